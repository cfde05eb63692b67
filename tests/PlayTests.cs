/*
 * Drives the game end to end through TestGame text commands such as click, type, tap, key and
 * show, and through direct calls on the game's managers, then checks manager state and the text
 * that show prints. A class fixture starts the game and a round once per test class. Each test
 * class constructor then resets the board and the spawned shapes, so every fact starts from a
 * known layout. Popups and piece moves take game time, which is why most steps are followed by
 * Game.Wait or WaitFor. Without them, a click could reach a popup that is not open yet, or a check
 * could read state before an animation ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Issue 4: a tournament game played through the host, as the player plays it.
public class RoundFixture
{
    /// <summary>
    /// xUnit builds one RoundFixture per test class that asks for it and shares it across that
    /// class's facts. The game is therefore started and a round begun only once per class. The test
    /// class constructors run before every fact and reset only what each fact needs.
    /// </summary>
    public RoundFixture()
    {
        TestGame.Start();
        TestGame.StartRound();
    }
}

/// <summary>
/// No fixture is used, because this fact must start from the lobby before any tournament exists. It
/// relies on playerLastTournament still being null after naming.
/// </summary>
public class FirstPlayTests
{
    [Fact]
    public void LobbyPlay_Name_GetReady_SignsUpAndLaysTheLevel()
    {
        TestGame.Start();
        TestGame.Run("click Play");
        Assert.True(TestGame.Screen("Gameplay"));
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("SelectNamePopup")));
        // The wait lets the name popup finish opening. While the name field is empty, both the
        // show text and a click report LetsGo as not pressable.
        Game.Wait(0.2f);
        Assert.Contains("[LetsGo] Let's go (cannot be pressed)", TestGame.Run("show"));
        Assert.Contains("cannot be pressed", TestGame.Run("click LetsGo"));

        // The name contains a space and an ampersand, and the username check below confirms it is
        // stored unchanged.
        TestGame.Run("type Name Tom & Jerry");
        Game.Wait(0.1f);
        TestGame.Run("click LetsGo");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("GetReadyPopup")));
        Assert.Equal("Tom & Jerry", AccountManager.instance.playerAccount.username);
        // Naming alone signs the player up to nothing: the tournament is only set once Play is
        // pressed on the get-ready popup.
        Assert.Null(AccountManager.instance.playerLastTournament);

        Game.Wait(0.6f);
        TestGame.Run("click Play");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle()));
        Tournament tournament = AccountManager.instance.playerLastTournament;
        // gridType picks one of twelve stored levels, and levels is indexed from zero, so gridType
        // 1 uses levels[0].
        Assert.InRange(tournament.gridType, 1, 12);
        Assert.Equal(tournament.id, AccountManager.instance.playerAccount.lastTournamentPlayedId);
        foreach (GridRegularPieceBasicInfo piece in LevelManager.Instance.levels[tournament.gridType - 1])
        {
            Assert.True(TestGame.Has(piece.gridRow, piece.gridColumn));
        }
        // Every listed cell occupied, plus an equal count of occupied slots, means the level was
        // laid exactly with no extra pieces.
        Assert.Equal(LevelManager.Instance.levels[tournament.gridType - 1].Count, GameplayManager.instance.gridSlotBehaviourList.Count(s => s.HasRegularPiece()));
        List<PieceGroupBehaviour> shapes = PieceGroupManager.instance.GetPieceGroupBehaviourList();
        Assert.Equal(3, shapes.Count);
        // Once spawning settles, each of the three shapes must sit on its own spawner transform,
        // in order, at zero local position.
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(PieceGroupManager.instance.spawnerGroup3.spawnerFinalTransformList[i], shapes[i].transform.parent);
            Assert.Equal(Vector3.zero, shapes[i].transform.localPosition);
        }

        // Leaving through pause takes the MainLobby button and then Confirm, with waits so that
        // each popup is open before its button is clicked.
        TestGame.Run("click Pause");
        Game.Wait(0.6f);
        TestGame.Run("click MainLobby");
        Game.Wait(0.6f);
        TestGame.Run("click Confirm");
        Assert.True(TestGame.WaitFor(() => TestGame.Screen("MainLobby")));
        string lobby = TestGame.Run("show");
        // The lobby title joins the tournament name with the last three characters of the id, so
        // an id ending in 4521 shows as #521.
        Assert.Contains("TournamentName: Tournament " + tournament.GetTournamentName() + " #" + tournament.id.Substring(tournament.id.Length - 3), lobby);
        // The pattern accepts any number of minute digits followed by two second digits, so the
        // check does not depend on how much time has passed.
        Assert.Matches(@"TimeLeft: \d+:\d\d", lobby);
        Assert.Contains("BestScore: 0", lobby);
    }
}

public class PlacingTests : IClassFixture<RoundFixture>
{
    /// <summary>
    /// Ten rows of ten free cells. In these boards each string is one row, with the first string as
    /// row 9 and the last as row 0; '#' marks a taken cell and '.' a free one. The blast cases
    /// below only add up with that order.
    /// </summary>
    private static readonly string[] _emptyBoard = Enumerable.Repeat("..........", 10).ToArray();

    /// <summary>
    /// Runs before every fact, so each one starts on an empty board with a Square2, a Single and a
    /// Line3 in the three spawner slots, whatever the previous fact left.
    /// </summary>
    public PlacingTests(RoundFixture fixture)
    {
        TestGame.SetBoard(_emptyBoard);
        TestGame.Spawn(PieceGroupShape.Square2, PieceGroupShape.Single, PieceGroupShape.Line3);
    }

    [Fact]
    public void AShapeDroppedOnFreeCellsIsPlacedAndScoresPerCell()
    {
        int score = TestGame.Score();
        // DragShape takes row then column. The Square2 dropped at (4,4) covers (4,4), (4,5), (3,4)
        // and (3,5), reaching one row down and one column right.
        TestGame.DragShape(TestGame.Shape(0), 4, 4);
        // Waiting for the last covered cell as well as Idle makes sure the placement has finished
        // before the score is read.
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Has(3, 5)));
        Assert.True(TestGame.Has(4, 4) && TestGame.Has(4, 5) && TestGame.Has(3, 4));
        // Four cells are placed and no line is completed, so the score rises by exactly four times
        // the per-cell points.
        Assert.Equal(score + 4 * BalanceParameters.parameters.scoringParameters.placeBlock_pointsPerCell, TestGame.Score());
        Assert.Equal(2, PieceGroupManager.instance.GetPieceGroupBehaviourList().Count);
    }

    [Fact]
    public void AShapeDroppedOverTakenCellsOrOffTheBoardSlidesBack()
    {
        // The only taken cell is row 4, column 4. A square dropped at (4,3) would cover it, and
        // (15,15) lies off the ten by ten board, so both drops must send the shape back.
        TestGame.SetBoard("..........", "..........", "..........", "..........", "..........", "....#.....", "..........", "..........", "..........", "..........");
        int score = TestGame.Score();
        PieceGroupBehaviour square = TestGame.Shape(0);

        TestGame.DragShape(square, 4, 3);
        // The shape slides back to zero local position under its spawner; Idle alone could become
        // true before the slide ends.
        Assert.True(TestGame.WaitFor(() => square.transform.localPosition == Vector3.zero && TestGame.Idle()));
        Assert.Equal(PieceGroupManager.instance.spawnerGroup3.spawnerFinalTransformList[0], square.transform.parent);

        TestGame.DragShape(square, 15, 15);
        Assert.True(TestGame.WaitFor(() => square.transform.localPosition == Vector3.zero && TestGame.Idle()));
        // Only the one preset cell is still occupied, the score is unchanged and all three shapes
        // remain.
        Assert.Equal(1, GameplayManager.instance.gridSlotBehaviourList.Count(s => s.HasRegularPiece()));
        Assert.Equal(score, TestGame.Score());
        Assert.Equal(3, PieceGroupManager.instance.GetPieceGroupBehaviourList().Count);
    }

    [Fact]
    public void WhileDraggingThePiecesThatWouldBlastAreMarked()
    {
        // Row 2 is full except column 5, so a single placed there would blast the whole row.
        TestGame.SetBoard("..........", "..........", "..........", "..........", "..........", "..........", "..........", "#####.####", "..........", "..........");
        PieceGroupBehaviour single = TestGame.Shape(1);
        Vector3 from = single.transform.position;
        // _isBlastTarget is private on PieceData, so reflection reads it from the regular piece in
        // row 2 at a given column.
        FieldInfo marked = typeof(PieceData).GetField("_isBlastTarget", BindingFlags.NonPublic | BindingFlags.Instance);
        System.Func<int, bool> isMarked = column => (bool)marked.GetValue(GameplayManager.instance.GetGridSlot(2, column).GetPieceDataByPieceType(PieceType.Regular));

        // These host touch calls keep the touch held between steps, so the blast marks can be
        // checked while the shape is still being dragged.
        HedgehogTeam.EasyTouch.EasyTouch.HostTouchStart(from);
        Game.Wait(0.2f);
        HedgehogTeam.EasyTouch.EasyTouch.HostDrag(new Vector2(5, 0));
        Game.Wait(0.2f);
        // Marks at both ends of row 2 show that the row would complete at this drag position, and
        // the show text carries the mark as well.
        Assert.True(isMarked(0) && isMarked(9));
        Assert.Contains("Pu*", TestGame.Run("show"));

        // At this position nothing would complete, so the marks must clear. Releasing here then
        // places the single at (6,5).
        HedgehogTeam.EasyTouch.EasyTouch.HostDrag(new Vector2(5, 4));
        Game.Wait(0.2f);
        Assert.False(isMarked(0));
        HedgehogTeam.EasyTouch.EasyTouch.HostTouchEnd(new Vector2(5, 4));
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Has(6, 5)));
    }

    [Fact]
    public void WhenAllThreeAreUsedANewSetArrives()
    {
        // Copied so the first three shapes stay available for checking after the manager's list
        // has been refilled.
        List<PieceGroupBehaviour> first = PieceGroupManager.instance.GetPieceGroupBehaviourList().ToList();
        TestGame.DragShape(first[0], 1, 0);
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Has(1, 0)));
        TestGame.DragShape(first[1], 5, 5);
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Has(5, 5)));
        // After two placements one shape remains and no new set has arrived yet.
        Assert.Single(PieceGroupManager.instance.GetPieceGroupBehaviourList());

        TestGame.DragShape(first[2], 8, 2);
        // The Line3 dropped at (8,2) covers columns 2 to 4 of row 8, so (8,4) is its last cell.
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Has(8, 4)));
        List<PieceGroupBehaviour> next = PieceGroupManager.instance.GetPieceGroupBehaviourList();
        Assert.Equal(3, next.Count);
        // None of the new shapes may be one of the first three, and all of them must slide in to
        // their spawner positions.
        Assert.DoesNotContain(next, first.Contains);
        Assert.True(TestGame.WaitFor(() => next.All(s => s.transform.localPosition == Vector3.zero)));
    }

    [Fact]
    public void AShapeThatFitsNowhereIsGreyed()
    {
        // After the single takes (0,0), the Square2 has nowhere to go on this board, while the
        // other single still fits.
        TestGame.SetSparseBoard();
        TestGame.Spawn(PieceGroupShape.Single, PieceGroupShape.Square2, PieceGroupShape.Single);

        TestGame.DragShape(TestGame.Shape(0), 0, 0);
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Has(0, 0)));
        // Shape(0) now returns the square, because the placed single has left the list.
        PieceGroupBehaviour square = TestGame.Shape(0);
        Assert.False(square.IsPickable());
        // A shape that fits nowhere cannot be picked, and all its renderers use the disabled
        // material; a shape that still fits keeps the enabled one.
        Assert.All(square.GetComponentsInChildren<Renderer>(), r => Assert.Equal(SpritesManager.instance.pieceDisabledMaterial, r.sharedMaterial));
        Assert.All(TestGame.Shape(1).GetComponentsInChildren<Renderer>(), r => Assert.Equal(SpritesManager.instance.pieceEnabledMaterial, r.sharedMaterial));
        // The actual colour name is replaced by Purple, so the check passes whatever colour was
        // spawned.
        Assert.Contains("Square2 Purple (greyed: fits nowhere)", TestGame.Run("show").Replace(square.pieceGroupData.pieceColor.ToString(), "Purple"));
    }
}

public class BlastTests : IClassFixture<RoundFixture>
{
    public BlastTests(RoundFixture fixture)
    {
        // Column 0 is filled in rows 1 to 9 and row 0 in columns 1 to 9, so one single at (0,0)
        // completes both row 0 and column 0.
        TestGame.SetBoard("#.........", "#.........", "#.........", "#.........", "#.........", "#.........", "#.........", "#.........", "#.........", ".#########");
        TestGame.Spawn(PieceGroupShape.Single, PieceGroupShape.Single, PieceGroupShape.Single);
    }

    private static List<MultiplierPieceData> Multipliers()
    {
        return GameplayManager.instance.GetExistingMultiplierPieceDataList();
    }

    [Fact]
    public void TwoLinesAtOnceScoreAndLeaveAMultiplierOnACellThatCompletesNoLine()
    {
        int score = TestGame.Score();
        TestGame.DragShape(TestGame.Shape(0), 0, 0);
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && !TestGame.Has(5, 0)));
        // One cell is placed and two lines blast. At one point per cell and ten per line, that is
        // 1 + 2 * 10 = 21 points.
        Assert.Equal(score + 1 + 2 * 10, TestGame.Score());
        Assert.DoesNotContain(GameplayManager.instance.gridSlotBehaviourList, s => s.HasRegularPiece());

        // A two-line blast leaves exactly one multiplier, x2 for 15 turns, on a cell of the
        // cleared row or column.
        MultiplierPieceData multiplier = Assert.Single(Multipliers());
        Assert.Equal(2, multiplier.multiplier);
        Assert.Equal(15, multiplier.remainingTurns);
        Assert.True(multiplier.gridSlot.row == 0 || multiplier.gridSlot.column == 0);
        // That slot alone yields no blast, so the multiplier sits where a piece would complete no
        // line.
        Assert.Empty(GameplayManager.instance.GetCurrentBlasts(new List<GridSlot> { multiplier.gridSlot }));
    }

    [Fact]
    public void ALineBlastedOverAMultiplierScoresItsPointsTimesTheMultiplier()
    {
        // Places an x3 multiplier for 15 turns on (0,0) and frees (5,0), so the drop completes row
        // 0 only. The short wait lets the board take the change before the score is read.
        GameplayManager.instance.CreateMultiplierPieceDataAtGridSlot(3, 15, GameplayManager.instance.GetGridSlot(0, 0));
        GameplayManager.instance.GetGridSlot(5, 0).ClearAll();
        Game.Wait(0.05f);
        int score = TestGame.Score();

        TestGame.DragShape(TestGame.Shape(0), 0, 0);
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && !TestGame.Has(0, 5)));
        // One cell plus one line of 10 points times 3 gives 1 + 30 = 31. The multiplier goes with
        // the blasted row.
        Assert.Equal(score + 1 + 10 * 3, TestGame.Score());
        Assert.Empty(Multipliers());
    }

    [Fact]
    public void AMultiplierBlinksInItsLastThreeTurnsAndVanishesAfterTheLast()
    {
        TestGame.SetBoard(Enumerable.Repeat("..........", 10).ToArray());
        // An x2 multiplier with three turns left, in the corner (9,9), away from the cells the
        // loop fills.
        MultiplierPieceData multiplier = GameplayManager.instance.CreateMultiplierPieceDataAtGridSlot(2, 3, GameplayManager.instance.GetGridSlot(9, 9));
        // _punchSequence is private on MultiplierGraphicsController; a non-null value shows that
        // blinking has started.
        FieldInfo blink = typeof(MultiplierGraphicsController).GetField("_punchSequence", BindingFlags.NonPublic | BindingFlags.Instance);
        MultiplierGraphicsController graphics = (MultiplierGraphicsController)multiplier.pieceBehaviour.pieceGraphicsController;

        // Each turn drops a single on the diagonal (1,1), (2,2), (3,3) of an empty board, which
        // blasts nothing, so only the turn count changes the multiplier. WaitFor returns before
        // the next iteration, so the lambda reads the current turn.
        for (int turn = 1; turn <= 3; turn++)
        {
            TestGame.DragShape(TestGame.Shape(0), turn, turn);
            Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Has(turn, turn)));
            // After the first turn two turns are left, already inside the last three, so the blink
            // must be running.
            if (turn == 1)
            {
                Assert.Equal(2, multiplier.remainingTurns);
                Assert.NotNull(blink.GetValue(graphics));
            }
        }
        Assert.Equal(0, multiplier.remainingTurns);
        Assert.Empty(Multipliers());
        // Uses == rather than Assert.Null, because a destroyed Unity object only compares equal to
        // null through UnityEngine.Object's == operator.
        Assert.True(multiplier.pieceBehaviour == null);
    }
}

public class LosingTests
{
    /// <summary>
    /// Placing the single at (0,0) scores one point and leaves the Square2 and the Line2 nowhere to
    /// go, so the game is lost with a score of 1. The waits let the lost phase and then the lose
    /// popup settle before the caller reads them.
    /// </summary>
    private static void LoseWithScore()
    {
        TestGame.SetSparseBoard();
        TestGame.Spawn(PieceGroupShape.Single, PieceGroupShape.Square2, PieceGroupShape.Line2);
        TestGame.DragShape(TestGame.Shape(0), 0, 0);
        Assert.True(TestGame.WaitFor(() => GameplayManager.instance.currentPhase == GameplayPhase.GameLost));
        Game.Wait(1);
        Assert.Contains("pu", TestGame.Run("show"));
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("LoseGamePopup")));
        Game.Wait(0.6f);
    }

    [Fact]
    public void FirstLossIsANewBest_ReportsTheScore_GoToLobbyOpensRateUsOnce()
    {
        // Each fact starts the game afresh, because the best score and the rate-us flag must begin
        // unset.
        TestGame.Start();
        TestGame.StartRound();
        LoseWithScore();

        string popup = TestGame.Run("show");
        Assert.Contains("NewBestScore: 1", popup);
        Assert.DoesNotContain("NotBest", popup);
        Assert.Contains("confetti flying", popup);
        // The reported score reaches the tournament asynchronously, hence the wait.
        Assert.True(TestGame.WaitFor(() => AccountManager.instance.playerLastTournament.GetScore(AccountManager.instance.playerAccount.id) == 1));

        TestGame.Run("click GoToLobby");
        Assert.True(TestGame.WaitFor(() => TestGame.Screen("MainLobby") && TestGame.Popup("RateUsPopup")));
        Assert.True(TestGame.WaitFor(() => AccountManager.instance.playerAccount.hasShowedRateUsAfterLevel1));
        Assert.Contains("BestScore: 1", TestGame.Run("show"));

        // Rating closes the popup. The account flag is now set, so the second loss below must not
        // open it again.
        TestGame.Run("click Star1");
        TestGame.Run("click Rate");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("RateUsPopup")));
        TestGame.StartRound();
        LoseWithScore();
        TestGame.Run("click GoToLobby");
        Assert.True(TestGame.WaitFor(() => TestGame.Screen("MainLobby")));
        Game.Wait(0.6f);
        Assert.False(TestGame.Popup("RateUsPopup"));
    }

    [Fact]
    public void ALossBelowTheBestShowsScoreAndBest_TryAgainGoesToGetReady()
    {
        TestGame.Start();
        TestGame.StartRound();
        bool reported = false;
        // Reporting 50 first puts the best score above the 1 this loss earns, so the popup shows
        // score and best instead of a new best.
        TournamentsAPICalls.ReportScore(AccountManager.instance.playerLastTournament.id, 50, t => reported = true);
        Assert.True(TestGame.WaitFor(() => reported));
        LoseWithScore();

        string popup = TestGame.Run("show");
        Assert.Contains("Score: 1", popup);
        Assert.Contains("BestScore: 50", popup);
        Assert.DoesNotContain("NewBestScore", popup);
        Assert.DoesNotContain("confetti flying", popup);

        TestGame.Run("click TryAgain");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("GetReadyPopup") && !TestGame.Popup("LoseGamePopup")));
        Game.Wait(0.6f);
        TestGame.Run("click Play");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle()));
        // TryAgain starts a fresh round with the score back at 0.
        Assert.Equal(0, TestGame.Score());
    }

    [Fact]
    public void ALossAfterTheTournamentsEndDoesNotEndTheNextRound()
    {
        // A six second tournament; the wait allows up to ten seconds for it to run out.
        TestGame.Start(tournamentSeconds: 6);
        TestGame.StartRound();
        Assert.True(TestGame.WaitFor(() => GameplayManager.instance.GetRemainingSeconds() <= 0, 10));
        LoseWithScore();

        TestGame.Run("click TryAgain");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("GetReadyPopup") && !TestGame.Popup("LoseGamePopup")));
        Game.Wait(0.6f);
        TestGame.Run("click Play");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle()));
        // Four seconds into the new round, with no lose popup and the player still able to move,
        // shows that the ended tournament does not end this round.
        Game.Wait(4);
        Assert.Equal(GameplayPhase.WaitingPlayerToMove, GameplayManager.instance.currentPhase);
        Assert.False(TestGame.Popup("LoseGamePopup"));

        // Continued on a cleared board, the lost game goes on
        LoseWithScore();
        // Clearing the board first leaves room for ContinueLostGame, so the phase returns to
        // waiting for a move.
        TestGame.SetBoard(Enumerable.Repeat("..........", 10).ToArray());
        GameplayManager.instance.ContinueLostGame();
        Game.Wait(1);
        Assert.Equal(GameplayPhase.WaitingPlayerToMove, GameplayManager.instance.currentPhase);
    }
}

public class JokerTests
{
    private static int Jokers()
    {
        return AccountManager.instance.GetPowerupAmount(PowerupType.Joker);
    }

    [Fact]
    public void TheAdButtonStartsWithThreeJokers_AJokerTappedOnACellResolvesItsBlasts_PressingAgainCancels()
    {
        TestGame.Start();
        // Stops at the get-ready popup. From there AdJokers starts the round with three jokers,
        // while Play starts it with none.
        TestGame.ToGetReady("Jo");
        TestGame.Run("click AdJokers");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && !TestGame.Popup("GetReadyPopup")));
        Assert.Equal(3, Jokers());
        Assert.Contains("Jokers: x3", TestGame.Run("show"));

        // Row 0 is full except column 3.
        TestGame.SetBoard("..........", "..........", "..........", "..........", "..........", "..........", "..........", "..........", "..........", "###.######");
        int score = TestGame.Score();
        // The first click opens the joker popup and makes Joker the active powerup; the second
        // click cancels it without spending one.
        TestGame.Run("click Joker");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("JokerPopup")));
        Assert.Equal(PowerupType.Joker, PowerupsManager.instance.activePowerupType);
        TestGame.Run("click Joker");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("JokerPopup")));
        Assert.Equal(PowerupType.None, PowerupsManager.instance.activePowerupType);
        Assert.Equal(3, Jokers());

        TestGame.Run("click Joker");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("JokerPopup")));
        // tap takes the column first, so 3 0 is row 0, column 3, the only free cell of row 0. The
        // joker fills it, row 0 blasts for 10 points with no per-cell points, and one joker is
        // spent.
        TestGame.Run("tap 3 0");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && !TestGame.Has(0, 0) && Jokers() == 2));
        Assert.False(TestGame.Has(0, 3));
        Assert.Equal(score + 10, TestGame.Score());
        Assert.False(TestGame.Popup("JokerPopup"));
        Assert.Contains("Jokers: x2", TestGame.Run("show"));
    }

    [Fact]
    public void WithNoJokersTheButtonPlaysAnAdAndAddsOne()
    {
        TestGame.Start();
        TestGame.ToGetReady("Jo");
        TestGame.Run("click Play");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && !TestGame.Popup("GetReadyPopup")));
        Assert.Equal(0, Jokers());

        // With no jokers left, the button grants one through an ad instead of opening the popup;
        // only the next click opens it.
        TestGame.Run("click Joker");
        Assert.True(TestGame.WaitFor(() => Jokers() == 1));
        Assert.False(TestGame.Popup("JokerPopup"));
        TestGame.Run("click Joker");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("JokerPopup")));
    }
}

public class PauseTests : IClassFixture<RoundFixture>
{
    /// <summary>
    /// Runs before each fact. A previous fact may have left the game on the lobby or a get-ready
    /// popup, in which case a new round is started before pausing.
    /// </summary>
    public PauseTests(RoundFixture fixture)
    {
        if (!TestGame.Idle() || !TestGame.Screen("Gameplay"))
        {
            TestGame.StartRound();
        }
        TestGame.Run("click Pause");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("PausePopup")));
        Game.Wait(0.6f);
    }

    [Fact]
    public void ThePopupShowsTheTimeLeft_ResumeCloses_SoundToggles()
    {
        // Remaining seconds are rounded up and formatted, then the last character is dropped, so a
        // one second tick between reading the time and showing it does not fail the check.
        string expected = StringFormatter.GetTime_MMSS((int)System.Math.Ceiling(GameplayManager.instance.GetRemainingSeconds()));
        Assert.Contains("TimeLeft: " + expected.Substring(0, expected.Length - 1), TestGame.Run("show"));

        // Sound flips the stored preference between 1 and 0 and mutes the effects source while it
        // is off.
        TestGame.Run("click Sound");
        Assert.Equal(0, Prefs.appAudioActive);
        Assert.Contains("SoundIcon: SoundOff", TestGame.Run("show"));
        Assert.Equal(0, AudioManager.Instance.FXAudioSource.volume);
        TestGame.Run("click Sound");
        Assert.Equal(1, Prefs.appAudioActive);
        Assert.Contains("SoundIcon: SoundOn", TestGame.Run("show"));

        TestGame.Run("click Resume");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("PausePopup")));
        Assert.True(TestGame.Screen("Gameplay"));
    }

    [Fact]
    public void RetryAsksForConfirmation_CancelHidesIt_ConfirmReportsAndGoesToGetReady()
    {
        TestGame.Run("click Retry");
        Assert.Contains("[Confirm]", TestGame.Run("show"));
        TestGame.Run("click Cancel");
        Assert.True(TestGame.WaitFor(() => !TestGame.Run("show").Contains("[Confirm]")));

        // Confirm reports this score, set straight on the controller. The >= check allows for a
        // higher score already held for this tournament.
        GameplayManager.instance.scoreController.score = 7;
        TestGame.Run("click Retry");
        Game.Wait(0.6f);
        TestGame.Run("click Confirm");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("GetReadyPopup") && !TestGame.Popup("PausePopup")));
        Assert.True(TestGame.WaitFor(() => AccountManager.instance.playerLastTournament.GetScore(AccountManager.instance.playerAccount.id) >= 7));
        Game.Wait(0.6f);
        TestGame.Run("click Play");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle()));
    }

    [Fact]
    public void MainLobbyAsksForConfirmation_ThenReportsAndGoesToTheLobby()
    {
        GameplayManager.instance.scoreController.score = 9;
        TestGame.Run("click MainLobby");
        Game.Wait(0.6f);
        TestGame.Run("click Confirm");
        Assert.True(TestGame.WaitFor(() => TestGame.Screen("MainLobby") && !TestGame.Popup("PausePopup")));
        // Going to the lobby hides the gameplay objects.
        Assert.False(GameplayManager.instance.gameplayObjects.activeSelf);
        Assert.True(AccountManager.instance.playerLastTournament.GetScore(AccountManager.instance.playerAccount.id) >= 9);
    }
}

public class BackKeyTests
{
    [Fact]
    public void TheBackKeyClosesTheOpenPopupAndStepsBack()
    {
        TestGame.Start();
        TestGame.StartRound();
        TestGame.Run("click Pause");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("PausePopup")));
        Game.Wait(0.6f);

        // Escape closes the pause popup and removes exactly one entry from the screen stack.
        int screens = GuiNavigationManager.Instance.screenStack.Count;
        TestGame.Run("key escape");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("PausePopup")));
        Assert.Equal(screens - 1, GuiNavigationManager.Instance.screenStack.Count);
        Assert.True(TestGame.Screen("Gameplay"));

        // A second escape from gameplay returns to the lobby.
        TestGame.Run("key escape");
        Assert.True(TestGame.Screen("MainLobby"));

        TestGame.Run("click HowToPlay");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("HowToPlayPopup")));
        Game.Wait(0.6f);
        TestGame.Run("key escape");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("HowToPlayPopup")));

        // Stepping back while skipping some screens keeps the order of the rest
        GuiNavigationManager navigation = GuiNavigationManager.Instance;
        // With the stack lobby, gameplay, lobby, gameplay, stepping back while skipping only None
        // lands on the lobby pushed just below the top.
        navigation.ClearStack();
        navigation.PushScreen(ScreenID.MainLobby);
        navigation.PushScreen(ScreenID.Gameplay);
        navigation.PushScreen(ScreenID.MainLobby);
        navigation.PushScreen(ScreenID.Gameplay);
        navigation.ReturnToPreviousScreen(new List<ScreenID> { ScreenID.None });
        Assert.True(TestGame.Screen("MainLobby"));
        Assert.False(TestGame.Screen("Gameplay"));
    }
}
