/*
 * Piece data for a multiplier piece, holding a multiplier value and a turn counter that
 * DecreaseRemainingTurns counts down.
 */
using UnityEngine;

public class MultiplierPieceData : PieceData
{
    public int multiplier;
    public int remainingTurns;

    public MultiplierPieceData(int multiplier, int remainingTurns, GridSlot gSlot) 
        : base (gSlot)
    {
        this.multiplier = multiplier;
        this.remainingTurns = remainingTurns;
        this.pieceType = PieceType.Multiplier;
    }

    public void DecreaseRemainingTurns()
    {
        // Clamped at zero: 1 becomes 0, and 0 stays 0.
        this.remainingTurns = System.Math.Max(0, remainingTurns - 1);
    }
}
