/*
 * Serializable record of one blast: the grid slots it clears, its orientation, its position and
 * its multiplier. ContainsPieceData tells whether a given piece sits in any of those slots.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class BlastData 
{
    public List<GridSlot> gridSlotsToBlast;
    public BlastOrientation blastOrientation;
    public int position;
    /// <summary>
    /// The initializer of 1 applies only when the constructor isn't run, since the constructor
    /// always overwrites it.
    /// </summary>
    public int multiplier = 1;

    public BlastData(List<GridSlot> gridSlotsToBlast, BlastOrientation blastOrientation, int position, int multiplier)
    {
        this.gridSlotsToBlast = gridSlotsToBlast;
        this.blastOrientation = blastOrientation;
        this.position = position;
        this.multiplier = multiplier;
    }

    /// <summary>
    /// Stops at the first slot whose piece list holds the piece, and returns false for an empty
    /// slot list.
    /// </summary>
    public bool ContainsPieceData(PieceData pieceData)
    {
        foreach (GridSlot gridSlot in gridSlotsToBlast)
        {
            if (gridSlot.pieces.Contains(pieceData))
            {
                return true;
            }
        }

        return false;
    }

}
