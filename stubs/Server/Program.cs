// Stand-in for the game's tournament server: console start of TournamentServer.
using System;
using System.Threading;

static class Program
{
    static void Main(string[] args)
    {
        string url = Environment.GetEnvironmentVariable("BLASTS_SERVER_URL");
        if (string.IsNullOrEmpty(url))
        {
            url = "http://localhost:5280/";
        }
        int seconds = 86400, minVersion = 1, maxVersion = 1;
        for (int i = 0; i < args.Length; i += 2)
        {
            int number = 0;
            bool valid = i + 1 < args.Length && (args[i] == "--url" || int.TryParse(args[i + 1], out number));
            switch (valid ? args[i] : "")
            {
                case "--url": url = args[i + 1]; break;
                case "--tournament-seconds": seconds = number; break;
                case "--min-version": minVersion = number; break;
                case "--max-version": maxVersion = number; break;
                default:
                    Console.Error.WriteLine("usage: Server [--url URL] [--tournament-seconds N] [--min-version N] [--max-version N]");
                    Environment.Exit(2);
                    break;
            }
        }
        TournamentServer server = new TournamentServer(url, seconds, minVersion, maxVersion);
        server.Start();
        Console.WriteLine("Blasts server stand-in listening on " + url + " (tournaments of " + seconds + " s, versions "
            + minVersion + " to " + Math.Max(minVersion, maxVersion) + ")");
        Thread.Sleep(Timeout.Infinite);
    }
}
