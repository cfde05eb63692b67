public static class StringFormatter
{
    /// <summary>
    /// 307 gives "05:07"; negative values show "00:00" and minutes are not wrapped into hours.
    /// </summary>
    public static string GetTime_MMSS(int seconds)
    {
        if (seconds < 0)
        {
            seconds = 0;
        }

        return (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
    }
}
