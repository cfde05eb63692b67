using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the server stand-in on this machine and the game through the host, as a player would.
public static class TestGame
{
    private static TournamentServer _server;

    public static string StartServer(int tournamentSeconds = 86400, int minVersion = 1)
    {
        StopServer();
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Constants.BASE_GAE_URL = "http://localhost:" + port + "/";
        _server = new TournamentServer(Constants.BASE_GAE_URL, tournamentSeconds, minVersion);
        _server.Start();
        return Constants.BASE_GAE_URL;
    }

    public static void StopServer()
    {
        if (_server != null)
        {
            _server.Stop();
            _server = null;
        }
    }

    public static string NewPrefs()
    {
        return Path.Combine(Path.GetTempPath(), "blasts-prefs-" + Guid.NewGuid().ToString("N") + ".json");
    }

    // Boots the host on these PlayerPrefs and waits for the lobby.
    public static void Boot(string prefs = null, bool waitForLobby = true)
    {
        Game.Boot(prefs ?? NewPrefs());
        if (waitForLobby)
        {
            Assert.True(WaitFor(() => Screen("MainLobby")), "the lobby did not open:\n" + Game.Show());
        }
    }

    // A server and a booted game with a fresh player.
    public static void Start(int tournamentSeconds = 86400)
    {
        StartServer(tournamentSeconds);
        Boot();
    }

    public static string Run(string command)
    {
        return Game.Run(command);
    }

    public static bool WaitFor(Func<bool> condition, float seconds = 15)
    {
        for (float waited = 0; waited < seconds; waited += 0.1f)
        {
            if (condition())
            {
                return true;
            }
            Game.Wait(0.1f);
        }
        return condition();
    }

    public static bool Screen(string id)
    {
        return Game.All<BlastsScreen>().Any(s => s.gameObject.activeInHierarchy && s.id.ToString() == id);
    }

    public static bool Popup(string id)
    {
        return Game.All<BlastsPopup>().Any(p => p.gameObject.activeInHierarchy && p.id.ToString() == id);
    }

    public static string Text(string popupOrScreen, string name)
    {
        Component owner = Game.All<BlastsPopup>().Cast<Component>().Concat(Game.All<BlastsScreen>()).First(c => c.gameObject.name.StartsWith(popupOrScreen));
        return owner.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).First(t => t.gameObject.name == name).text;
    }

    // From the lobby to the get-ready popup: Play, then the name when asked.
    public static void ToGetReady(string name = "Ana")
    {
        Run("click Play");
        if (WaitFor(() => Popup("SelectNamePopup"), 2))
        {
            Run("type Name " + name);
            Game.Wait(0.1f);
            Run("click LetsGo");
            Assert.True(WaitFor(() => Popup("GetReadyPopup") && !Popup("SelectNamePopup")), Game.Show());
        }
        Assert.True(WaitFor(() => Popup("GetReadyPopup")), Game.Show());
        Game.Wait(0.6f);
    }

    // Plays from the lobby to a running game: name (when asked), get ready, Play.
    public static void StartRound(string name = "Ana")
    {
        ToGetReady(name);
        Run("click Play");
        Assert.True(WaitFor(() => GameplayManager.instance.currentPhase == GameplayPhase.WaitingPlayerToMove && !Popup("GetReadyPopup")), Game.Show());
    }

    // Lays the board from rows of text, top row first: '#' a regular piece, '.' empty.
    public static void SetBoard(params string[] rows)
    {
        GameplayManager gameplay = GameplayManager.instance;
        gameplay.ResetAndClearGrid();
        for (int i = 0; i < rows.Length; i++)
        {
            for (int column = 0; column < rows[i].Length; column++)
            {
                if (rows[i][column] == '#')
                {
                    gameplay.CreateRegularPieceAtGridSlot(PieceColor.Purple, gameplay.GetGridSlot(rows.Length - 1 - i, column));
                }
            }
        }
        Game.Wait(0.05f);
    }

    // A free cell only where row + column is a multiple of three: no two free cells touch, no line is full.
    public static void SetSparseBoard()
    {
        string[] board = new string[10];
        for (int i = 0; i < 10; i++)
        {
            int row = 9 - i;
            board[i] = new string(Enumerable.Range(0, 10).Select(column => (row + column) % 3 == 0 ? '.' : '#').ToArray());
        }
        SetBoard(board);
    }

    // Puts these shapes in the spawners, in their first rotation, as the editor tools do.
    public static void Spawn(params PieceGroupShape[] shapes)
    {
        List<PieceGroupMaster> masters = shapes.Select(s => PieceGroupMasterProvider.instance.GetPieceGroupMaster(s, Rotation.Rotation_0)).ToList();
        bool spawned = false;
        PieceGroupManager.instance.SpawnPrefixedPieceGroupBehaviours(masters, true, false, changed => spawned = true);
        Assert.True(WaitFor(() => spawned, 3));
    }

    public static PieceGroupBehaviour Shape(int index)
    {
        return PieceGroupManager.instance.GetPieceGroupBehaviourList()[index];
    }

    // Drags the shape so that its top-left cell lands on (row, column), with the host's command.
    public static void DragShape(PieceGroupBehaviour shape, float row, float column)
    {
        List<List<bool>> structure = shape.pieceGroupData.pieceGroupMaster.piecesStructure;
        Vector3 from = shape.transform.position;
        float x = column + structure[0].Count / 2f - 0.5f;
        float y = row - structure.Count - 1;
        Run(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", from.x, from.y, x, y));
        Game.Wait(0.1f);
    }

    public static bool Has(int row, int column)
    {
        return GameplayManager.instance.GetGridSlot(row, column).HasRegularPiece();
    }

    public static bool Idle()
    {
        return GameplayManager.instance.currentPhase == GameplayPhase.WaitingPlayerToMove;
    }

    public static int Score()
    {
        return GameplayManager.instance.scoreController.score;
    }

    // What the game printed while the action ran.
    public static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    // Another player, straight through the server's calls: joins the open tournament with a score.
    public static string OtherPlayer(string name, int score)
    {
        using (HttpClient http = new HttpClient())
        {
            Func<string, JObject> get = path => JObject.Parse(http.GetStringAsync(Constants.BASE_GAE_URL + path).Result);
            string id = (string)get("accounts/createGuestAccount")["account"]["id"];
            get("accounts/selectaccountname?userId=" + id + "&name=" + name);
            string tournament = (string)get("tournaments/signuptotournament?userId=" + id)["tournament"]["id"];
            get("tournaments/reportscore?userId=" + id + "&tournamentId=" + tournament + "&score=" + score);
            return tournament;
        }
    }

    // Plays a round to the pause popup's Main lobby, reporting this score.
    public static void PlayAndReport(int score)
    {
        StartRound();
        GameplayManager.instance.scoreController.score = score;
        Run("click Pause");
        Game.Wait(0.6f);
        Run("click MainLobby");
        Game.Wait(0.6f);
        Run("click Confirm");
        Assert.True(WaitFor(() => Screen("MainLobby") && !Popup("PausePopup")), Game.Show());
    }
}
