/*
 * Exercises FacebookManager through the Facebook Unity SDK and its JavaScript path, calls the
 * account, balance and version server APIs directly, and runs scene tools through "send <object>
 * <method>". GameFixture starts the game once per class that uses it, and facts in those classes
 * share that running game, including its logged-in player account. TestGame.Capture gathers what
 * runs inside it prints, so SDK and debug calls that only log can be checked by their output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Facebook.Unity;
using UnityEngine;
using Xunit;

// Issue 6: the Facebook calls, the server calls nothing in the game makes yet, and the editor tools.
public class GameFixture
{
    public GameFixture()
    {
        TestGame.Start();
    }
}

public class FacebookManagerTests : IClassFixture<GameFixture>
{
    private FacebookManager _facebook = FacebookManager.instance;

    [Fact]
    public void LoginWithTheUnitySdkFetchesTheUserData_LogoutLogsOut_JavascriptAsksThePage()
    {
        bool? loggedIn = null;
        // With the Unity SDK, login reports success through the callback only after the user data
        // arrives, and requests these three permissions.
        _facebook.FBLogin(result => loggedIn = result, FacebookManager.LoginType.UnitySDK);
        Assert.True(TestGame.WaitFor(() => loggedIn.HasValue, 3));
        Assert.True(loggedIn.Value);
        Assert.True(_facebook.facebookDataReceived);
        Assert.Equal(new[] { "public_profile", "email", "user_friends" }, AccessToken.CurrentAccessToken.Permissions);

        _facebook.FBLogout();
        Assert.False(FB.IsLoggedIn);

        // The JavaScript path calls no SDK method; it asks the hosting page through an external
        // call that is recorded in Application.lastExternalCall.
        _facebook.FBLogin(null, FacebookManager.LoginType.JavascriptSDK);
        Assert.Equal("FBLogin()", Application.lastExternalCall);
        int invites = -1;
        _facebook.FBRequest(n => invites = n, FacebookManager.LoginType.JavascriptSDK, "Join", "Play Blasts");
        Assert.Equal("FBSend()", Application.lastExternalCall);
        // Feeds back the page's reply to the send request, which the manager turns into an invite
        // count of 1.
        _facebook.ParseSendInfo("true");
        Assert.Equal(1, invites);
    }

    [Fact]
    public void ShareAndInvitation()
    {
        bool? shared = null;
        _facebook.FBFeed(ok => shared = ok, FacebookManager.LoginType.UnitySDK, "https://example.com/blasts", "Blasts", "", "A block puzzle", "");
        Assert.True(TestGame.WaitFor(() => shared.HasValue, 3));
        Assert.True(shared.Value);

        _facebook.FBLogout();
        string printed = TestGame.Capture(() =>
        {
            // Called while logged out, the invitation logs in first and then prints the app
            // request.
            _facebook.SendFBInvitation();
            Game.Wait(0.3f);
        });
        Assert.True(FB.IsLoggedIn);
        Assert.Contains("Facebook: app request \"title\": message", printed);
    }

    [Fact]
    public void AppRequests_Events_AndTheProfilePicture()
    {
        bool loggedIn = false;
        _facebook.FBLogin(result => loggedIn = result, FacebookManager.LoginType.UnitySDK);
        Assert.True(TestGame.WaitFor(() => loggedIn, 3));

        IGraphResult requests = null;
        // Needs the login above; the reply's dictionary carries a data key.
        _facebook.ReadMyFBAppRequests(result => requests = result);
        Assert.True(TestGame.WaitFor(() => requests != null, 3));
        Assert.Contains("data", requests.ResultDictionary.Keys);

        string printed = TestGame.Capture(() =>
        {
            // Deleting a request and logging a level event only produce printed output here, so
            // the captured text is checked.
            _facebook.DeleteAppRequest("4242");
            _facebook.LogAchievedLevelEvent("7");
            Game.Wait(0.2f);
        });
        Assert.Contains("DeleteAppRequestCallback: {\"success\":true}", printed);
        Assert.Contains("app event fb_mobile_level_achieved", printed);
        Assert.Contains("\"fb_level\":\"7\"", printed);

        Texture2D picture = null;
        // The callback receives the same texture that is stored in profilePicture.
        _facebook.FBUnitySDKGetProfilePicture(texture => picture = texture);
        Assert.True(TestGame.WaitFor(() => picture != null, 5));
        Assert.Same(_facebook.profilePicture, picture);
    }
}

public class ServerCallTests : IClassFixture<GameFixture>
{
    /// <summary>
    /// Server calls complete asynchronously, so each wait allows up to ten.
    /// </summary>
    private static void Settle(System.Func<bool> done)
    {
        Assert.True(TestGame.WaitFor(done, 10));
    }

    [Fact]
    public void AppVersion_SetThenGet_AndARefusal()
    {
        bool set = false;
        AppVersionManager.SetAppVersion("3", "7", () => set = true);
        Settle(() => set);
        int min = 0, max = 0;
        // The callback sets both values at once, so waiting for max to change is enough.
        AppVersionManager.GetAppVersion((a, b) => { min = a; max = b; });
        Settle(() => max != 0);
        Assert.Equal(3, min);
        Assert.Equal(7, max);

        FailResponseData fail = null;
        // A minimum above the maximum is refused through the failure callback, with a code below 1
        // and a message.
        AppVersionManager.SetAppVersion("9", "2", null, f => fail = f);
        Settle(() => fail != null);
        Assert.True(fail.code < 1);
        Assert.False(string.IsNullOrEmpty(fail.message));
    }

    [Fact]
    public void BalanceParameters_UpdateThenGet()
    {
        // Only the scoring parameters are set; the read-back checks that both values survive.
        BalanceParameters changed = new BalanceParameters { scoringParameters = new ScoringParameters { placeBlock_pointsPerCell = 3, blast_pointsPerRowColumn = 25 } };
        BalanceParameters updated = null;
        BalanceParametersAPICalls.UpdateBalanceParameters(changed, b => updated = b);
        Settle(() => updated != null);
        BalanceParameters read = null;
        BalanceParametersAPICalls.GetBalanceParameters((b, min, max) => read = b);
        Settle(() => read != null);
        Assert.Equal(3, read.scoringParameters.placeBlock_pointsPerCell);
        Assert.Equal(25, read.scoringParameters.blast_pointsPerRowColumn);
    }

    [Fact]
    public void Account_SaveThenGet_RedeemAdminVars_AndRefusalsOfAnUnknownAccount()
    {
        Account account = AccountManager.instance.playerAccount;
        account.jokers = 12;
        account.hasShowedRateUsAfterLevel1 = true;
        Account saved = null;
        AccountsAPICalls.SaveAccountAndInventory(account, a => saved = a);
        Settle(() => saved != null);
        Account read = null;
        AccountsAPICalls.GetAccountAndInventory(a => read = a);
        Settle(() => read != null);
        Assert.Equal(account.id, read.id);
        Assert.Equal(12, read.jokers);
        Assert.True(read.hasShowedRateUsAfterLevel1);

        Account redeemed = null;
        AccountsAPICalls.RedeemAdminVars(account, a => redeemed = a);
        Settle(() => redeemed != null);
        Assert.Equal(account.id, redeemed.id);

        // GetAccountAndInventory takes no account, so the unknown account is installed as the
        // player's account for these calls. The finally block restores the real one for the other
        // facts sharing the fixture.
        Account unknown = new Account { id = "999", username = "" };
        AccountManager.instance.playerAccount = unknown;
        try
        {
            List<FailResponseData> fails = new List<FailResponseData>();
            AccountsAPICalls.GetAccountAndInventory(null, f => fails.Add(f));
            AccountsAPICalls.SaveAccountAndInventory(unknown, null, f => fails.Add(f));
            AccountsAPICalls.RedeemAdminVars(unknown, null, f => fails.Add(f));
            Settle(() => fails.Count == 3);
            Assert.All(fails, f => Assert.False(string.IsNullOrEmpty(f.message)));
        }
        finally
        {
            AccountManager.instance.playerAccount = account;
        }
    }
}

public class LevelLoaderTests
{
    [Fact]
    public void LoadFirstLevelStartsTheCurrentTournamentsLevel()
    {
        TestGame.Start();
        // Plays and reports a score of 0, so a current tournament exists for the level loader.
        TestGame.PlayAndReport(0);
        Tournament tournament = AccountManager.instance.playerLastTournament;

        TestGame.Run("send Test_LevelLoader LoadFirstLevel");
        Assert.True(TestGame.WaitFor(() => TestGame.Idle() && TestGame.Screen("Gameplay")));
        List<GridRegularPieceBasicInfo> level = LevelManager.Instance.levels[tournament.gridType - 1];
        Assert.All(level, piece => Assert.True(TestGame.Has(piece.gridRow, piece.gridColumn)));
        Assert.Equal(level.Count, GameplayManager.instance.gridSlotBehaviourList.Count(s => s.HasRegularPiece()));
        Assert.Equal(3, PieceGroupManager.instance.GetPieceGroupBehaviourList().Count);
    }
}

public class PelnorixTests : IClassFixture<RoundFixture>
{
    [Fact]
    public void ThePrefixedGridFillsAllButTheDiagonalAndSpawnsTheListedShapes()
    {
        // Fills every cell except the diagonal, (8,9) and row 9 from column 6 on; for example
        // (9,5) is taken and (9,6) is free. The listed shapes are then spawned in order.
        TestGame.Run("send Test_Pelnorix SetPrefixedGridAndSpawnPieces");
        Assert.True(TestGame.WaitFor(() => PieceGroupManager.instance.GetPieceGroupBehaviourList().All(s => s.transform.localPosition == Vector3.zero)));
        for (int row = 0; row < 10; row++)
        {
            for (int column = 0; column < 10; column++)
            {
                bool expected = row != column && !(row == 8 && column == 9) && !(row == 9 && column >= 6);
                Assert.Equal(expected, TestGame.Has(row, column));
            }
        }
        Test_Pelnorix pelnorix = Game.All<Test_Pelnorix>().Single();
        Assert.Equal(pelnorix.pieceGroupMasterList.Select(m => m.pieceGroupShape), PieceGroupManager.instance.GetPieceGroupBehaviourList().Select(s => s.pieceGroupData.pieceGroupShape));
    }

    [Fact]
    public void TheTestGridIsColouredEachFrame_AndTheFakeGridQueryKeepsTheFreeSlotsThatBlastNothing()
    {
        Test_Pelnorix pelnorix = Game.All<Test_Pelnorix>().Single();
        // A captured debug print of the component's test dictionary.
        Assert.Contains("{\"test1\":false}", TestGame.Capture(() => TestGame.Run("send Test_Pelnorix DebugBoolDictionary")));

        TestGame.Run("send Test_Pelnorix SetInitialTestGrid");
        Game.Wait(0.1f);
        // One sprite per cell of the ten by ten grid, coloured each frame from the test grid.
        Assert.Equal(100, pelnorix.gridSprites.Count);
        Assert.Equal(Color.white, pelnorix.gridSprites[0].color);
        Assert.Equal(Color.red, pelnorix.gridSprites[1].color);
        Assert.Equal(Color.white, pelnorix.gridSprites[95].color);

        // _mapStatus is private, so reflection reads it to feed the query.
        List<FakeGridSlot> status = (List<FakeGridSlot>)typeof(Test_Pelnorix).GetField("_mapStatus", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pelnorix);
        List<FakeGridSlot> free = pelnorix.GetAvailableFakeGridSlotsNotBlastable(status);
        // The free slots that blast nothing are (8,8), (8,9) and all of row 9. Both sides are
        // sorted, so order does not matter.
        List<string> expected = new List<string> { "8,8", "8,9" };
        expected.AddRange(Enumerable.Range(0, 10).Select(column => "9," + column));
        Assert.Equal(expected.OrderBy(x => x), free.Select(s => s.row + "," + s.column).OrderBy(x => x));
    }
}

public class GridArrangerTests
{
    [Fact]
    public void ArrangeGridLaysTheSlotsRowByRowAgain()
    {
        TestGame.Start();
        GridArranger arranger = Game.All<GridArranger>().Single();
        Assert.Equal(100, arranger.transform.childCount);
        // Child 73 is row 7, column 3 at (3, 7, 0): children run row by row, with x as column and
        // y as row.
        Assert.Equal(new Vector3(3, 7, 0), arranger.transform.GetChild(73).localPosition);

        // An offset of one in x moves every slot one unit right, so child 73 goes to (4, 7, 0) and
        // keeps its row and column.
        arranger.gridOffset = new Vector2(1, 0);
        TestGame.Run("send Grid ArrangeGrid");
        Assert.Equal(100, arranger.transform.childCount);
        Transform slot = arranger.transform.GetChild(73);
        Assert.Equal(new Vector3(4, 7, 0), slot.localPosition);
        Assert.Equal(7, slot.GetComponent<GridSlot>().row);
        Assert.Equal(3, slot.GetComponent<GridSlot>().column);
    }
}

public class ShineTests
{
    [Fact]
    public void StoppedBetweenTwoShinesTheShardStaysStill()
    {
        TestGame.Start();
        SpriteShardShineAnimation shine = Game.All<SpriteShardShineAnimation>().Single();
        // Stops, plays for a second, then stops again, with waits longer than a shine.
        TestGame.Run("send SparkleShard StopAnimation");
        Game.Wait(1.2f);
        TestGame.Run("send SparkleShard PlayAnimation");
        Game.Wait(1);
        TestGame.Run("send SparkleShard StopAnimation");
        Game.Wait(1.2f);
        // After stopping, the shard is back at unit scale and fully transparent.
        Assert.Equal(Vector3.one, shine.transform.localScale);
        Assert.Equal(0f, shine.mySpriteRenderer.color.a);
    }
}
