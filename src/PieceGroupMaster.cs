/*
 * One piece group shape in one rotation: a grid of booleans where true marks a filled cell, plus
 * the color and the rotations the shape allows. It is written and read as JSON through
 * JsonSerializerUtil.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PieceGroupMaster
{
    public PieceGroupShape pieceGroupShape;
    public Rotation rotation;
    public List<Rotation> validRotations;

    //Colors
    public PieceColor pieceColor;
    public List<List<bool>> piecesStructure;

    public PieceGroupMaster(){}

    public PieceGroupMaster(PieceGroupShape pieceGroupShape, Rotation rotation, List<Rotation> validRotations, PieceColor pieceColor, List<List<bool>> piecesStructure)
    {
        this.pieceGroupShape = pieceGroupShape;
        this.rotation = rotation;
        this.validRotations = validRotations;
        this.pieceColor = pieceColor;
        // Each row is copied so masters built from another grid don't share rows with it;
        // validRotations is kept as the same list.
        this.piecesStructure = new List<List<bool>>();
        foreach (List<bool> list in piecesStructure)
        {
            this.piecesStructure.Add(new List<bool>(list));
        }
    }

    public bool IsPiece(int pieceRow, int pieceColumn)
    {
        // Row first, then column; an index outside the grid throws.
        return piecesStructure[pieceRow][pieceColumn];
    }

    public bool IsValidRotation(Rotation rotation)
    {
        return validRotations.Contains(rotation);
    }

    public bool IsLargePieceGroup()
    {
        // For example, a grid with four true cells counts as large only when LARGE_PIECEGROUP_SIZE
        // is four or less.
        return GetPiecesAmount() >= Constants.LARGE_PIECEGROUP_SIZE;
    }

    public int GetPiecesAmount()
    {
        int result = 0;
        foreach (List<bool> row in piecesStructure)
        {
            foreach (bool cell in row)
            {
                if (cell)
                {
                    result += 1;
                }
            }
        }
        return result;
    }

    public string Serialize()
    {
        return JsonSerializerUtil.SerializeObject(this);
    }

    public static PieceGroupMaster Deserialize(string json)
    {
        return JsonSerializerUtil.DeserializeObject<PieceGroupMaster>(json);
    }
}
