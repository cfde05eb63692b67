/*
 * Serializable holder for the scoring parameters, with one static instance reachable from
 * anywhere.
 */
using UnityEngine;

[System.Serializable]
public class BalanceParameters
{
    public static BalanceParameters parameters;
    public ScoringParameters scoringParameters;
}
