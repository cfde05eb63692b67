/*
 * Flat snapshot of a piece's type, color, grid slot and multiplier, copied from the PieceData
 * behind a PieceBehaviour.
 */
using UnityEngine;

[System.Serializable]
public class PieceAuxiliarData
{
    public PieceType pieceType;
    public PieceColor pieceColor;
    public GridSlot gridSlot;
    public int multiplier;

    public PieceAuxiliarData() { }

    public PieceAuxiliarData(PieceBehaviour pieceBehaviour) 
    {
        pieceType =  pieceBehaviour.pieceData.pieceType;
        pieceColor = pieceBehaviour.pieceData.pieceColor;
        gridSlot = pieceBehaviour.pieceData.gridSlot;
        // Non-multiplier pieces get 1; the cast assumes that Multiplier type always means a
        // MultiplierPieceData.
        multiplier = pieceBehaviour.pieceData.pieceType != PieceType.Multiplier ? 1 : ((MultiplierPieceData)pieceBehaviour.pieceData).multiplier;
    }

}
