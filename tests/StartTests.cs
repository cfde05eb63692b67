/*
 * Boots the game from the splash scene against a server that TestGame starts, and checks the
 * account login as well as the splash's error and update screens. One prefs store is reused across
 * boots, so a later boot finds the user id the first one saved. Starting the server again gives a
 * server without that account, and stopping it leaves the game nothing to reach.
 */
using UnityEngine;
using Xunit;

// Issue 3: the start, from the splash to the lobby, and the splash's errors.
public class StartTests
{
    [Fact]
    public void FirstRunCreatesAGuestAccount_SecondRunLogsItIn()
    {
        TestGame.StartServer();
        // The same prefs feed both boots, so the second boot must log in with the stored id
        // instead of creating a new guest.
        string prefs = TestGame.NewPrefs();

        TestGame.Boot(prefs);
        Assert.NotNull(BalanceParameters.parameters);
        string id = AccountManager.instance.playerAccount.id;
        Assert.False(string.IsNullOrEmpty(id));
        Assert.Equal(id, Prefs.userId);
        string lobby = TestGame.Run("show");
        Assert.Contains("Click here to start your first tournament", lobby);
        Assert.Contains("GoldMedals: x0", lobby);
        Assert.Contains("SoundIcon: SoundOn", lobby);

        TestGame.Boot(prefs);
        Assert.Equal(id, AccountManager.instance.playerAccount.id);
        Assert.Contains("Click here to start your first tournament", TestGame.Run("show"));

        // A server that lost the account: the login fails and the game stays on the splash
        TestGame.StartServer();
        // The stored id is unknown to the new server, so login fails. Two seconds later the game
        // has still not left the splash.
        TestGame.Boot(prefs, waitForLobby: false);
        Assert.True(TestGame.WaitFor(() => TestGame.Run("show").Contains("NoInternetMessage")));
        Game.Wait(2);
        Assert.Equal("Splash", EngineRunner.activeSceneName);
    }

    [Fact]
    public void WithoutTheServerTheSplashShowsNoInternetAndStops()
    {
        TestGame.StartServer();
        TestGame.StopServer();

        TestGame.Boot(waitForLobby: false);
        Assert.True(TestGame.WaitFor(() => TestGame.Run("show").Contains("NoInternetMessage")));
        Game.Wait(2);
        Assert.Equal("Splash", EngineRunner.activeSceneName);
        // Without a server no account is ever set.
        Assert.Null(AccountManager.instance.playerAccount);
    }

    [Fact]
    public void BelowTheMinimumVersionTheSplashAsksForAnUpdate()
    {
        TestGame.StartServer();
        string url = Constants.BASE_GAE_URL;
        TestGame.StopServer();
        // Started on the same base URL the game calls, in place of the default server.
        TournamentServer server = new TournamentServer(url, 86400, 2, 5);
        server.Start();
        // The finally block stops this server even when an assertion fails, so later tests can
        // start their own.
        try
        {
            TestGame.Boot(waitForLobby: false);
            Assert.True(TestGame.WaitFor(() => TestGame.Run("show").Contains("[Update]")));
            Assert.True(GlobalManager.instance.currentVersion < 2);

            TestGame.Run("click Update");
            Assert.Equal(Constants.ANDROID_APP_LINK, Application.lastOpenedURL);
            Game.Wait(2);
            Assert.Equal("Splash", EngineRunner.activeSceneName);

            TestGame.Run("click Quit");
            Assert.True(EngineRunner.quitRequested);
        }
        finally
        {
            server.Stop();
        }
    }
}
