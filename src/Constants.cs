using System;

public static class Constants
{
    // Server address; the BLASTS_SERVER_URL environment variable points the game at another server.
    public static string BASE_GAE_URL = GetServerUrl();

    public const string URL_ACCOUNT_API = "accounts/";
    public const string URL_TOURNAMENTS_API = "tournaments/";
    public const string URL_BALANCEPARAMETERS_API = "balanceparameters/";
    public const string URL_APPLICATION_CONTROLLER = "application/";

    public const int GRID_SIZE = 10;
    public const int LARGE_PIECEGROUP_SIZE = 5;

    public const string ANDROID_APP_LINK = "https://play.google.com/store/apps/details?id=com.lannotec.blockpuzzletournament";

    public const string kProductIDNoAds = "noads";

    public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static string GetServerUrl()
    {
        string url = Environment.GetEnvironmentVariable("BLASTS_SERVER_URL");
        if (string.IsNullOrEmpty(url))
        {
            url = "http://localhost:5280/";
        }

        // The API paths are appended straight after the base address.
        return url.EndsWith("/") ? url : url + "/";
    }
}
