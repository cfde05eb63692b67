/*
 * Holds the shape, rotation and colour of a piece group and resolves the matching PieceGroupMaster
 * from PieceGroupMasterProvider on every access, so a rotation change changes the master returned.
 * The rotation helpers step through the four rotation values and keep the first one the current
 * master accepts.
 */
#pragma warning disable 0649
using UnityEngine;

public class PieceGroupData
{
    public PieceGroupShape pieceGroupShape;
    public Rotation rotation;
    public PieceColor pieceColor;

    public PieceGroupMaster pieceGroupMaster => PieceGroupMasterProvider.instance.GetPieceGroupMaster(pieceGroupShape, rotation);

    public PieceGroupData(PieceGroupMaster pieceGroupMaster)
    {
        pieceGroupShape = pieceGroupMaster.pieceGroupShape;
        rotation = pieceGroupMaster.rotation;

        // Picks a random colour from Blue up to, not including, Max.
        pieceColor = (PieceColor)RandomGenerator.Random((int)PieceColor.Blue, (int)PieceColor.Max);
    }
    
    /// <summary>
    /// Uses the given colour instead of a random one.
    /// </summary>
    public PieceGroupData(PieceGroupMaster pieceGroupMaster, PieceColor pieceColor)
    {
        pieceGroupShape = pieceGroupMaster.pieceGroupShape;
        rotation = pieceGroupMaster.rotation;
        this.pieceColor = pieceColor;
    }

    /// <summary>
    /// Tries rotation + 1, + 2, + 3 modulo 4: from rotation 3 it tries 0, 1, 2. If none is valid,
    /// the current rotation is returned.
    /// </summary>
    public Rotation GetRotationRight()
    {
        Rotation newRotation = rotation;
        for (int i = 1; i < 4; i++)
        {
            newRotation = (Rotation)(((int)rotation + i) % 4);
            if (pieceGroupMaster.IsValidRotation(newRotation))
                return newRotation;
        }

        return rotation;
    }

    /// <summary>
    /// Tries + 3, + 2, + 1 modulo 4, one step back first: from rotation 0 it tries 3, 2, 1. If none
    /// is valid, the current rotation is returned.
    /// </summary>
    public Rotation GetRotationLeft()
    {
        Rotation newRotation = rotation;
        for (int i = 3; i > 0; i--)
        {
            newRotation = (Rotation)(((int)rotation + i) % 4);
            if (pieceGroupMaster.IsValidRotation(newRotation))
                return newRotation;
        }
        
        return rotation;
    }
}
