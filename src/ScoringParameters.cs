/*
 * Serializable point values per placed cell and per blasted row or column, read by
 * ScoreController.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ScoringParameters
{
    public int placeBlock_pointsPerCell;
    public int blast_pointsPerRowColumn;
}
