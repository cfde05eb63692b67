/*
 * Each property reads its PlayerPrefs key on every get and returns the default shown when the key
 * is missing. It writes the key on every set, and nothing is cached.
 */
using UnityEngine;

/// <summary>
/// Values kept on the device through PlayerPrefs, each under its own name as key.
/// </summary>
public static class Prefs
{
    public static string userId
    {
        get { return PlayerPrefs.GetString("userId", string.Empty); }
        // Setters don't call PlayerPrefs.Save; Unity writes changes to disk on quit or on an
        // explicit Save.
        set { PlayerPrefs.SetString("userId", value); }
    }

    /// <summary>
    /// An int flag, as PlayerPrefs stores no bools; it reads 1 until it is first set.
    /// </summary>
    public static int appAudioActive
    {
        get { return PlayerPrefs.GetInt("appAudioActive", 1); }
        set { PlayerPrefs.SetInt("appAudioActive", value); }
    }

    public static int firstTournamentPlayed
    {
        get { return PlayerPrefs.GetInt("firstTournamentPlayed", 0); }
        set { PlayerPrefs.SetInt("firstTournamentPlayed", value); }
    }

    public static int rewardClaimed
    {
        get { return PlayerPrefs.GetInt("rewardClaimed", 0); }
        set { PlayerPrefs.SetInt("rewardClaimed", value); }
    }

    public static string lastTournamentPlayedId
    {
        get { return PlayerPrefs.GetString("lastTournamentPlayedId", string.Empty); }
        set { PlayerPrefs.SetString("lastTournamentPlayedId", value); }
    }

    public static int levelsCompletedInARow
    {
        get { return PlayerPrefs.GetInt("levelsCompletedInARow", 0); }
        set { PlayerPrefs.SetInt("levelsCompletedInARow", value); }
    }
}
