/*
 * Holds one tournament as received from the server and converts its string millisecond timestamps
 * to and from DateTime. The getters, IsTournamentClosed and GetRemainingSeconds all parse the same
 * strings and add them to Constants.UnixEpoch, while the setters write them back through
 * DateTimeOffset.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Tournament record; the dates are strings of Unix-epoch milliseconds, as the server sends them,
/// so they survive JsonUtility-style serialization, which has no DateTime support.
/// </summary>
[Serializable]
public class Tournament 
{
    public string id;
    public string startingDate_Ticks;
    public string endingDate_Ticks;
    public int gridType;
    public bool closed;
    public List<Tuple> scores;

    public DateTime GetStartingDate()
    {
        // long.Parse throws on a null or non-numeric string, so the field must hold digits before
        // any date getter is called.
        return FromMillisecondsSinceUnixEpoch(long.Parse(startingDate_Ticks));
    }

    public void SetStartingDate(DateTime dateTime)
    {
        // DateTimeOffset uses the local offset for Local or Unspecified values and zero for Utc
        // ones, so a UTC time ten seconds after the epoch stores "10000".
        startingDate_Ticks = new DateTimeOffset(dateTime).ToUnixTimeMilliseconds().ToString();
    }

    public DateTime GetEndingDate()
    {
        return FromMillisecondsSinceUnixEpoch(long.Parse(endingDate_Ticks));
    }

    public void SetEndingDate(DateTime dateTime)
    {
        endingDate_Ticks = new DateTimeOffset(dateTime).ToUnixTimeMilliseconds().ToString();
    }

    /// <summary>
    /// The stored value is read as Unix-epoch milliseconds, as GetEndingDate reads it.
    /// </summary>
    public bool IsTournamentClosed()
    {
        // Decided from the ending date alone; the closed field is not consulted.
        return FromMillisecondsSinceUnixEpoch(long.Parse(endingDate_Ticks)) < DateTime.UtcNow;
    }

    DateTime FromMillisecondsSinceUnixEpoch (long milliseconds)
    {
        return Constants.UnixEpoch.AddMilliseconds (milliseconds);
    }

    public int GetRemainingSeconds()
    {
        // The cast truncates toward zero: 90.7 seconds left gives 90, and the result turns
        // negative once the end is a full second past.
        return (int) ((FromMillisecondsSinceUnixEpoch(long.Parse(endingDate_Ticks)) - DateTime.UtcNow).TotalSeconds);
    }

    public int GetScore(string userId)
    {
        int score = 0;

        if (scores != null)
        {
            // Find returns the first entry whose key matches; a null list or no match yields 0.
            Tuple data = scores.Find(x => x.key == userId);

            score = data == null ? 0 : data.value;
        }

        return score;
    }

    public string GetTournamentName()
    {
        string name = string.Empty;

        // Any gridType outside 1 to 12 returns an empty name.
        switch (gridType)
        {
            case 1:
                name = "Four Blocks";
                break;

            case 2:
                name = "Take the L";
                break;

            case 3:
                name = "Framed Box";
                break;

            case 4:
                name = "One Cube";
                break;

            case 5:
                name = "The Z";
                break;

            case 6:
                name = "Pink Frame";
                break;

            case 7:
                name = "Diagonals";
                break;

            case 8:
                name = "Sunflowers";
                break;

            case 9:
                name = "El Loco";
                break;

            case 10:
                name = "Manhattan";
                break;

            case 11:
                name = "Tropicana";
                break;

            case 12:
                name = "Blockin";
                break;
        }

        return name;
    }
}
