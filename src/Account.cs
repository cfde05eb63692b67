/*
 * Serializable player account: identity, purchase flag, medal tallies, last tournament, rate-us
 * flag and joker count.
 */
using System;

[Serializable]
public class Account
{
    public string id;
    public string username;
    public bool hasPurchased;

    public int goldMedals;
    public int silverMedals;
    public int bronzeMedals;

    public string lastTournamentPlayedId;
    public bool hasShowedRateUsAfterLevel1;

    // Joker powerups in stock
    public int jokers;
}
