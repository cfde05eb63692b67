// Stand-in for the game's tournament server (the back end behind Constants.BASE_GAE_URL): accounts,
// app version, balance parameters and timed tournaments with medals, kept in memory, served over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class TournamentServer
{
    class Entry
    {
        public string userId;
        public int score;
    }

    class Match
    {
        public string id;
        public long start, end;
        public int gridType;
        public bool closed, medalsGiven;
        public List<Entry> scores = new List<Entry>();
    }

    class Fail : Exception
    {
        public Fail(string message) : base(message) { }
    }

    // Kept by the server: a client's stale copy must not undo medals or the sign-up.
    static readonly string[] ServerKeptFields = { "id", "goldMedals", "silverMedals", "bronzeMedals", "lastTournamentPlayedId" };
    static readonly string[] MedalFields = { "goldMedals", "silverMedals", "bronzeMedals" };

    readonly HttpListener _listener = new HttpListener();
    readonly string _basePath;
    readonly long _tournamentMilliseconds;
    readonly Dictionary<string, JObject> _accounts = new Dictionary<string, JObject>();
    readonly List<Match> _tournaments = new List<Match>();
    readonly Random _random = new Random();
    long _nextAccountId = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    int _nextTournamentId = 1001;
    int _minVersion, _maxVersion;
    JObject _balanceParameters = JObject.Parse("{scoringParameters: {placeBlock_pointsPerCell: 1, blast_pointsPerRowColumn: 10}}");
    Thread _thread;

    public TournamentServer(string url, int tournamentSeconds, int minVersion, int maxVersion = 1)
    {
        if (!url.EndsWith("/"))
        {
            url += "/";
        }
        _listener.Prefixes.Add(url);
        _basePath = new Uri(url.Replace("://+", "://localhost").Replace("://*", "://localhost")).AbsolutePath;
        _tournamentMilliseconds = tournamentSeconds * 1000L;
        _minVersion = minVersion;
        _maxVersion = Math.Max(minVersion, maxVersion);
    }

    public void Start()
    {
        _listener.Start();
        _thread = new Thread(Serve) { IsBackground = true, Name = "TournamentServer" };
        _thread.Start();
    }

    public void Stop()
    {
        _listener.Close();
        if (_thread != null)
        {
            _thread.Join(2000);
        }
    }

    void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception)
            {
                continue;
            }
            try
            {
                Answer(context);
            }
            catch (Exception e)
            {
                Console.WriteLine("Server: " + e.Message);
            }
        }
    }

    void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        if (path.StartsWith(_basePath, StringComparison.OrdinalIgnoreCase))
        {
            path = path.Substring(_basePath.Length);
        }
        string body;
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        JObject answer;
        try
        {
            JObject posted = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            answer = Handle(path.Trim('/').ToLowerInvariant(), ParseQuery(request.Url.Query), posted);
            answer["result"] = 1;
        }
        catch (Exception e) when (e is Fail || e is JsonException)
        {
            answer = new JObject { ["result"] = 0, ["message"] = e.Message };
        }
        byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
        Console.WriteLine("Server: " + request.HttpMethod + " " + request.Url.PathAndQuery + " -> result " + answer["result"]
            + (answer["message"] != null ? " (" + answer["message"] + ")" : ""));
    }

    JObject Handle(string method, Dictionary<string, string> query, JObject body)
    {
        switch (method)
        {
            case "accounts/createguestaccount":
            {
                string id = (_nextAccountId++).ToString();
                _accounts[id] = new JObject
                {
                    ["id"] = id, ["username"] = "", ["hasPurchased"] = false, ["goldMedals"] = 0, ["silverMedals"] = 0,
                    ["bronzeMedals"] = 0, ["lastTournamentPlayedId"] = null, ["hasShowedRateUsAfterLevel1"] = false, ["jokers"] = 0
                };
                return Reply(_accounts[id], null);
            }
            case "accounts/selectaccountname":
            {
                JObject account = Account(Arg(query, "userId"));
                if (!query.ContainsKey("name"))
                {
                    throw new Fail("missing parameter name");
                }
                account["username"] = query["name"];
                return Reply(account, null);
            }
            case "accounts/login":
            {
                JObject account = Account(Arg(query, "userId"));
                string lastId = (string)account["lastTournamentPlayedId"];
                return Reply(account, _tournaments.Find(t => t.id == lastId));
            }
            case "accounts/getaccountandinventory":
            case "accounts/redeemadminvars":
                return Reply(Account(PostedAccountId(body)), null);
            case "accounts/saveaccountandinventory":
            {
                JObject posted = body["account"] as JObject;
                if (posted == null)
                {
                    throw new Fail("missing account");
                }
                JObject account = Account(PostedAccountId(body));
                foreach (JProperty field in posted.Properties())
                {
                    if (!ServerKeptFields.Contains(field.Name))
                    {
                        account[field.Name] = field.Value.DeepClone();
                    }
                }
                return Reply(account, null);
            }
            case "application/getversion":
                return Versions(new JObject());
            case "application/modifyversion":
            {
                int min = Number(query, "newminimumversion"), max = Number(query, "newmaximumversion");
                if (min > max)
                {
                    throw new Fail("minimum version " + min + " is above maximum version " + max);
                }
                _minVersion = min;
                _maxVersion = max;
                return Versions(new JObject());
            }
            case "balanceparameters/getbalanceparameters":
                return Versions(new JObject { ["balanceParameters"] = _balanceParameters.DeepClone() });
            case "balanceparameters/updatebalanceparameters":
            {
                JObject posted = body["balanceParameters"] as JObject;
                if (posted == null)
                {
                    throw new Fail("missing balanceParameters");
                }
                _balanceParameters = (JObject)posted.DeepClone();
                return Versions(new JObject { ["balanceParameters"] = _balanceParameters.DeepClone() });
            }
            case "tournaments/signuptotournament":
            {
                string userId = Arg(query, "userId");
                JObject account = Account(userId);
                Match tournament = _tournaments.LastOrDefault(t => !Ended(t)) ?? Open();
                if (!tournament.scores.Exists(e => e.userId == userId))
                {
                    tournament.scores.Add(new Entry { userId = userId, score = 0 });
                }
                account["lastTournamentPlayedId"] = tournament.id;
                return Reply(account, tournament);
            }
            case "tournaments/reportscore":
            {
                string userId = Arg(query, "userId");
                Account(userId);
                Match tournament = Tournament(Arg(query, "tournamentId"));
                int score = Number(query, "score");
                Entry entry = tournament.scores.Find(e => e.userId == userId);
                if (entry == null)
                {
                    entry = new Entry { userId = userId, score = score };
                    tournament.scores.Add(entry);
                }
                entry.score = Math.Max(entry.score, score);
                return Reply(null, tournament);
            }
            case "tournaments/getlasttournamentresults":
            {
                string userId = Arg(query, "userId");
                JObject account = Account(userId);
                string lastId = (string)account["lastTournamentPlayedId"];
                Match tournament = _tournaments.Find(t => t.id == lastId && Ended(t))
                    ?? _tournaments.Where(t => Ended(t) && t.scores.Exists(e => e.userId == userId)).OrderBy(t => t.end).LastOrDefault();
                if (tournament == null)
                {
                    throw new Fail("no finished tournament for account " + userId);
                }
                tournament.closed = true;
                if (!tournament.medalsGiven)
                {
                    tournament.medalsGiven = true;
                    List<Entry> ranking = Ranking(tournament);
                    for (int place = 0; place < Math.Min(3, ranking.Count); place++)
                    {
                        JObject winner;
                        if (_accounts.TryGetValue(ranking[place].userId, out winner))
                        {
                            winner[MedalFields[place]] = ((int?)winner[MedalFields[place]] ?? 0) + 1;
                        }
                    }
                }
                return Reply(account, tournament);
            }
            case "tournaments/getusertournaments":
            {
                string userId = Arg(query, "userId");
                Account(userId);
                List<Match> played = _tournaments.Where(t => t.scores.Exists(e => e.userId == userId)).Reverse().ToList();
                JObject reply = new JObject();
                reply["tournaments"] = played.Count == 0 ? JValue.CreateNull() : new JArray(played.Select(ToJson));
                return reply;
            }
        }
        throw new Fail("unknown method " + method);
    }

    Match Open()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Match tournament = new Match
        {
            id = (_nextTournamentId++).ToString(), start = now, end = now + _tournamentMilliseconds, gridType = _random.Next(1, 13)
        };
        _tournaments.Add(tournament);
        return tournament;
    }

    static bool Ended(Match tournament)
    {
        return tournament.closed || DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() >= tournament.end;
    }

    static List<Entry> Ranking(Match tournament)
    {
        return tournament.scores.OrderByDescending(e => e.score).ToList();
    }

    JObject ToJson(Match tournament)
    {
        JArray scores = new JArray();
        foreach (Entry entry in Ranking(tournament))
        {
            JObject account;
            _accounts.TryGetValue(entry.userId, out account);
            scores.Add(new JObject
            {
                ["key"] = entry.userId, ["value"] = entry.score, ["userName"] = account != null ? (string)account["username"] : ""
            });
        }
        return new JObject
        {
            ["id"] = tournament.id, ["startingDate_Ticks"] = tournament.start.ToString(), ["endingDate_Ticks"] = tournament.end.ToString(),
            ["gridType"] = tournament.gridType, ["closed"] = Ended(tournament), ["scores"] = scores
        };
    }

    JObject Reply(JObject account, Match tournament)
    {
        JObject reply = new JObject();
        if (account != null)
        {
            reply["account"] = account.DeepClone();
        }
        reply["tournament"] = tournament != null ? ToJson(tournament) : JValue.CreateNull();
        return reply;
    }

    JObject Versions(JObject reply)
    {
        reply["minVersion"] = _minVersion;
        reply["maxVersion"] = _maxVersion;
        return reply;
    }

    JObject Account(string id)
    {
        JObject account;
        if (id == null || !_accounts.TryGetValue(id, out account))
        {
            throw new Fail("unknown account " + id);
        }
        return account;
    }

    Match Tournament(string id)
    {
        Match tournament = _tournaments.Find(t => t.id == id);
        if (tournament == null)
        {
            throw new Fail("unknown tournament " + id);
        }
        return tournament;
    }

    static string PostedAccountId(JObject body)
    {
        string id = (string)body.SelectToken("account.id");
        if (string.IsNullOrEmpty(id) && (long?)body["requesterAccountId"] > 0)
        {
            id = body["requesterAccountId"].ToString();
        }
        if (string.IsNullOrEmpty(id))
        {
            throw new Fail("missing requesterAccountId");
        }
        return id;
    }

    static string Arg(Dictionary<string, string> query, string name)
    {
        string value;
        if (!query.TryGetValue(name, out value) || value == "")
        {
            throw new Fail("missing parameter " + name);
        }
        return value;
    }

    static int Number(Dictionary<string, string> query, string name)
    {
        int value;
        if (!int.TryParse(Arg(query, name), out value))
        {
            throw new Fail("parameter " + name + " is not a number");
        }
        return value;
    }

    static Dictionary<string, string> ParseQuery(string query)
    {
        Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = part.IndexOf('=');
            string key = Uri.UnescapeDataString(equals < 0 ? part : part.Substring(0, equals));
            result[key] = equals < 0 ? "" : Uri.UnescapeDataString(part.Substring(equals + 1));
        }
        return result;
    }
}
