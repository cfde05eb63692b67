using System.Collections.Generic;

/// <summary>
/// Random numbers from one shared generator; integer ranges leave the upper bound out.
/// </summary>
public static class RandomGenerator
{
    private static readonly System.Random _random = new System.Random();

    public static float Random(float min, float max)
    {
        return min + (float)_random.NextDouble() * (max - min);
    }

    public static int Random(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }

        return _random.Next(min, max);
    }

    /// <summary>
    /// Gives the default value for a null or empty list.
    /// </summary>
    public static T RandomFromList<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }

        return list[Random(0, list.Count)];
    }
}
