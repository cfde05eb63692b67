/*
 * Drives the lobby as a player would, through TestGame commands such as "click", "key escape" and
 * "show", and checks both the printed screen and the components behind it. The tests cover the
 * sound toggle, the how-to-play slides and their interstitial, the tournament history and reward
 * popups with their rankings and medals, the leaderboard and rate buttons, purchases with and
 * without payment, the error popup when the server is stopped, and the end-of-game popup. Settings
 * that must outlive a restart are checked by keeping PlayerPrefs.filePath from the first run and
 * passing it to TestGame.Boot, which starts the game again on that same file. Global switches such
 * as test payment are reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// Issue 5: the lobby's buttons, the popups they open and the tournaments' results.
public class SoundTests
{
    [Fact]
    public void TheSoundButtonMutesTheEffectsAndTheChoiceOutlivesARestart()
    {
        TestGame.Start();
        // Kept so the reboot below reads the same preferences file, which is what lets the mute
        // choice be seen after a restart.
        string prefs = PlayerPrefs.filePath;
        TestGame.Run("click Sound");
        Assert.Contains("SoundIcon: SoundOff", TestGame.Run("show"));
        // Muting sets both the effects source and the button source to zero volume. Unmuting later
        // brings them back to 1 and stores 1 in Prefs.appAudioActive.
        Assert.Equal(0, AudioManager.Instance.FXAudioSource.volume);
        Assert.Equal(0, AudioManager.Instance.buttonAudioSource.volume);

        TestGame.Boot(prefs);
        Assert.Contains("SoundIcon: SoundOff", TestGame.Run("show"));
        Assert.False(AudioManager.Instance.isSoundOn);
        TestGame.Run("click Sound");
        Assert.Contains("SoundIcon: SoundOn", TestGame.Run("show"));
        Assert.Equal(1, AudioManager.Instance.FXAudioSource.volume);
        Assert.Equal(1, Prefs.appAudioActive);
    }
}

public class HowToPlayTests
{
    [Fact]
    public void SlidesMoveWithNextAndPrevious_EveryThirdOpeningPlaysAnInterstitial()
    {
        TestGame.Start();
        string printed = TestGame.Capture(() => TestGame.Run("click HowToPlay"));
        // The first opening plays no interstitial. Only the third opening, further down, does.
        Assert.DoesNotContain("Ads: showing video", printed);
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("HowToPlayPopup")));
        string popup = TestGame.Run("show");
        // On the first slide Previous cannot be pressed and the first radio marks the page.
        Assert.Contains("[Previous] < (cannot be pressed)", popup);
        Assert.Contains("Radio1: RadioOn", popup);
        Assert.Contains("Radio2: RadioOff", popup);

        TestGame.Run("click Next");
        TestGame.Run("click Next");
        TestGame.Run("click Next");
        // The wait lets the slide movement finish before the screen and the slider position are
        // read.
        Game.Wait(0.6f);
        popup = TestGame.Run("show");
        Assert.Contains("[Next] > (cannot be pressed)", popup);
        Assert.Contains("Radio4: RadioOn", popup);
        Assert.Contains("Radio1: RadioOff", popup);
        // After three Next presses the slider sits on the fourth slide at x = -3600, which is
        // three slides of 1200 each to the left.
        Assert.Equal(-3600, ((HowToPlayPopup)Popups.Get(PopupID.HowToPlayPopup)).slider.localPosition.x, 1);
        TestGame.Run("click Previous");
        Assert.Contains("Radio3: RadioOn", TestGame.Run("show"));

        TestGame.Run("click Close");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("HowToPlayPopup")));
        // The second opening again shows no video. The popup is then closed with the back key, and
        // the third opening is the one that plays the video.
        Assert.DoesNotContain("Ads: showing video", TestGame.Capture(() => TestGame.Run("click HowToPlay")));
        TestGame.Run("key escape");
        Game.Wait(0.6f);
        Assert.Contains("Ads: showing video", TestGame.Capture(() => TestGame.Run("click HowToPlay")));
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("HowToPlayPopup")));
        // A new opening starts again at the first slide, not where the last one was left.
        Assert.Contains("Radio1: RadioOn", TestGame.Run("show"));
    }
}

public class HistoryTests
{
    [Fact]
    public void AListOfTheTournamentsWithPlaceAndScore_ARowShowsItsRanking()
    {
        TestGame.Start();
        TestGame.Run("click History");
        // With no tournament played yet, History opens an error popup instead of the list.
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("ErrorPopup")));
        Assert.Contains("You haven't been in a tournament yet!", TestGame.Run("show"));
        TestGame.Run("key escape");

        TestGame.PlayAndReport(40);
        Tournament tournament = AccountManager.instance.playerLastTournament;
        // Added after the player reported 40, this second player's 70 puts the player in 2nd
        // place.
        TestGame.OtherPlayer("Bea", 70);

        TestGame.Run("click History");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("TournamentHistoryPopup")));
        string list = TestGame.Run("show");
        // The row title is the tournament name, then "#" and the last three characters of the
        // tournament id.
        Assert.Contains("Tournament: " + tournament.GetTournamentName() + " #" + tournament.id.Substring(tournament.id.Length - 3), list);
        Assert.Contains("Place: 2nd", list);
        Assert.Contains("Score: 40", list);
        TournamentHistoryElement row = Game.All<TournamentHistoryElement>().Single(e => e.gameObject.activeInHierarchy);
        // Second place gives the row the silver highlight colour.
        Assert.Equal(row.silverHighlightColor, row.highlightImage.color);

        TestGame.Run("click ViewResults");
        string results = TestGame.Run("show");
        Assert.Contains("Bea", results);
        // While the ranking is shown the ViewResults button is gone, and Back brings it back.
        Assert.DoesNotContain("[ViewResults]", results);
        TournamentHistoricPopup popup = (TournamentHistoricPopup)Popups.Get(PopupID.TournamentHistoryPopup);
        Assert.Equal("Bea", popup.userIDs[0].text);
        Assert.Equal("Ana", popup.userIDs[1].text);
        // Rows follow the scores, so the player's row is index 1 and only its highlight is on. The
        // third row is hidden because only two players took part.
        Assert.True(popup.rankHighlights[1].enabled);
        Assert.False(popup.rankHighlights[0].enabled);
        Assert.False(popup.userIDs[2].transform.parent.gameObject.activeSelf);

        TestGame.Run("click Back");
        Assert.Contains("[ViewResults]", TestGame.Run("show"));
    }

    [Fact]
    public void BelowTheTopNineThePlayersOwnPlaceShowsInTheTenthRow()
    {
        TestGame.Start();
        TestGame.PlayAndReport(5);
        for (int i = 0; i < 10; i++)
        {
            TestGame.OtherPlayer("P" + i, 100 + i);
        }

        TestGame.Run("click History");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("TournamentHistoryPopup")));
        Assert.Contains("Place: 11th", TestGame.Run("show"));
        TestGame.Run("click ViewResults");
        TournamentHistoricPopup popup = (TournamentHistoricPopup)Popups.Get(PopupID.TournamentHistoryPopup);
        // The top nine rows list the best scores, from 109 in row 0 down. The player is outside
        // the top nine, so the tenth row shows the player with rank 11.
        Assert.True(popup.userIDs[9].gameObject.activeInHierarchy);
        Assert.Equal("Ana", popup.userIDs[9].text);
        Assert.Equal("11", popup.tenthUserRank.text);
        Assert.Equal("P9", popup.userIDs[0].text);

        popup.OnClickViewTournamentResults(Ranking(AccountManager.instance.playerAccount.id, 150));
        Assert.True(popup.userIDs[9].gameObject.activeInHierarchy);
        // With 150 the player is first, so row 0 is highlighted and the others follow from 109
        // down. The score 101 then falls 10th, so the tenth row shows P1 with rank 10.
        Assert.Equal("P1", popup.userIDs[9].text);
        Assert.Equal("10", popup.tenthUserRank.text);
        Assert.True(popup.rankHighlights[0].enabled);
    }

    // Ten other players scoring 100 to 109, and the player with this score
    public static Tournament Ranking(string playerId, int score)
    {
        Tournament tournament = new Tournament { id = "1001", gridType = 1, scores = new List<Tuple>() };
        for (int i = 0; i < 10; i++)
        {
            tournament.scores.Add(new Tuple { key = "other" + i, value = 100 + i, userName = "P" + i });
        }
        tournament.scores.Add(new Tuple { key = playerId, value = score, userName = "Ana" });
        return tournament;
    }

    [Fact]
    public void ATournamentEndIsKeptAsTheServerSendsIt_AndItIsClosedOnceItHasPassed()
    {
        Tournament tournament = new Tournament();
        DateTime end = DateTime.UtcNow.AddMinutes(-1);
        tournament.SetEndingDate(end);
        Assert.True(tournament.IsTournamentClosed());
        // Ticks / 10000 gives whole milliseconds, so the stored end must match the one set to the
        // millisecond.
        Assert.Equal(end.Ticks / 10000, tournament.GetEndingDate().Ticks / 10000);

        tournament.SetEndingDate(DateTime.UtcNow.AddHours(1));
        Assert.False(tournament.IsTournamentClosed());
        // An end one hour ahead leaves at most 3600 seconds. The lower bound of 3590 allows for
        // time passing during the test.
        Assert.InRange(tournament.GetRemainingSeconds(), 3590, 3600);
    }
}

public class RewardTests
{
    [Fact]
    public void AClosedTournamentShowsItsRankingOnce_AndTheMedalsFollowTheServer()
    {
        // An eight-second tournament closes, and its reward popup appears, within the test's
        // 15-second waits.
        TestGame.Start(tournamentSeconds: 8);
        string prefs = PlayerPrefs.filePath;
        TestGame.PlayAndReport(30);
        TestGame.OtherPlayer("Bea", 90);

        Assert.True(TestGame.WaitFor(() => TestGame.Popup("TournamentRewardPopup"), 15));
        Game.Wait(0.6f);
        TournamentRewardPopup popup = (TournamentRewardPopup)Popups.Get(PopupID.TournamentRewardPopup);
        Assert.Equal("Bea", popup.userIDs[0].text);
        Assert.Equal("Ana", popup.userIDs[1].text);
        Assert.False(popup.userIDs[2].gameObject.activeInHierarchy);
        Assert.Contains("confetti flying", TestGame.Run("show"));
        // The alpha of the player's highlight is sampled twice, 0.2 seconds apart, and a change
        // shows that the highlight is animating.
        float alpha = popup.rankHighlights[1].color.a;
        Game.Wait(0.2f);
        Assert.NotEqual(alpha, popup.rankHighlights[1].color.a);
        // Finishing second earns one silver medal.
        Assert.Equal(1, AccountManager.instance.playerAccount.silverMedals);

        TestGame.Run("click Close");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("TournamentRewardPopup")));
        // Two more seconds pass with no popup, which shows that a closed tournament's ranking is
        // offered only once.
        Game.Wait(2);
        Assert.False(TestGame.Popup("TournamentRewardPopup"));
        Assert.Contains("Join a new tournament", TestGame.Run("show"));

        // A second, larger tournament in the same run shows all its rows
        TestGame.PlayAndReport(50);
        TestGame.OtherPlayer("Cy", 10);
        TestGame.OtherPlayer("Di", 20);
        TestGame.OtherPlayer("Ed", 60);
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("TournamentRewardPopup"), 15));
        // The scores 60, 50, 20 and 10 set the row order, with the player's 50 second.
        Assert.Equal(new[] { "Ed", "Ana", "Di", "Cy" }, popup.userIDs.Take(4).Select(t => t.text));
        Assert.All(popup.userIDs.Take(4), t => Assert.True(t.gameObject.activeInHierarchy));
        // Given the eleven-player ranking with the player on 5, this popup also puts the player in
        // the tenth row with rank 11, as the history popup does.
        popup.SetGUI(HistoryTests.Ranking(AccountManager.instance.playerAccount.id, 5));
        Assert.True(popup.userIDs[9].gameObject.activeInHierarchy);
        Assert.Equal("Ana", popup.userIDs[9].text);
        Assert.Equal("11", popup.tenthUserRank.text);

        TestGame.Boot(prefs);
        // Two second places give two silver medals, and the count survives booting on the kept
        // preferences.
        Assert.Contains("SilverMedals: x2", TestGame.Run("show"));
    }
}

public class HallOfFameTests
{
    [Fact]
    public void HallOfFameReportsTheBestScoreAndOpensTheLeaderboard()
    {
        TestGame.Start();
        TestGame.PlayAndReport(25);
        string printed = TestGame.Capture(() => TestGame.Run("click HallOfFame"));
        // The button reports the player's score of 25 before opening the leaderboard.
        Assert.Contains("score 25 reported", printed);
        Assert.Contains("leaderboard YOUR_LEADERBOARD_ID shown", printed);
    }
}

public class RateUsTests
{
    [Fact]
    public void TheLobbyButtonOpensTheStore_FourOrFiveStarsConfirm_ThreeOrFewerJustClose()
    {
        TestGame.Start();
        TestGame.Run("click RateUs");
        // The lobby button opens the store page directly, without showing the popup.
        Assert.Equal(Constants.ANDROID_APP_LINK, Application.lastOpenedURL);

        RateUsPopup popup = (RateUsPopup)Popups.Show(PopupID.RateUsPopup);
        Game.Wait(0.6f);
        // The popup opens with four of its five stars selected.
        Assert.Equal(new[] { true, true, true, true, false }, popup.starsImages.Select(i => i.enabled));
        // Cleared so the check after confirming proves that the store page was opened again.
        Application.lastOpenedURL = null;
        TestGame.Run("click Rate");
        // With four stars, Rate asks for confirmation first, and only ConfirmRating opens the
        // store.
        Assert.True(popup.confirmPanel.activeSelf);
        TestGame.Run("click ConfirmRating");
        Assert.Equal(Constants.ANDROID_APP_LINK, Application.lastOpenedURL);
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("RateUsPopup")));

        Popups.Show(PopupID.RateUsPopup);
        Game.Wait(0.6f);
        Application.lastOpenedURL = null;
        TestGame.Run("click Star3");
        // Choosing the third star leaves only the first three selected.
        Assert.Equal(new[] { true, true, true, false, false }, popup.starsImages.Select(i => i.enabled));
        TestGame.Run("click Rate");
        Assert.False(popup.confirmPanel.activeSelf);
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("RateUsPopup")));
        // The URL was cleared above, so null here shows that no page was opened.
        Assert.Null(Application.lastOpenedURL);
    }
}

public class PurchaseTests
{
    [Fact]
    public void UnpaidPurchasesChangeNothing()
    {
        TestGame.Start();
        string printed = TestGame.Capture(() => { TestGame.Run("click NoAds"); Game.Wait(0.5f); });
        // Without test payment the purchase fails, and neither the account nor the NoAds button
        // changes.
        Assert.Contains("OnPurchaseFailed", printed);
        Assert.False(AccountManager.instance.playerAccount.hasPurchased);
        Assert.Contains("[NoAds]", TestGame.Run("show"));

        Popups.Show(PopupID.StorePopup);
        Game.Wait(0.6f);
        string store = TestGame.Run("show");
        foreach (string pack in new[] { "10 Jokers", "55 Jokers", "180 Jokers", "325 Jokers" })
        {
            Assert.Contains("Amount: " + pack, store);
        }
        TestGame.Run("click Buy2");
        Game.Wait(0.5f);
        // Buy2, a paid joker pack, adds no jokers when payment fails.
        Assert.Equal(0, AccountManager.instance.GetPowerupAmount(PowerupType.Joker));
    }

    [Fact]
    public void PaidNoAdsIsKeptOnTheServerAndStopsBannerAndInterstitials_PaidJokerPacksAddTheirJokers()
    {
        TestGame.Start();
        string prefs = PlayerPrefs.filePath;
        // Payment is switched on for the whole game, so the finally block switches it off even
        // when an assertion fails.
        UnityPurchasing.SetTestPayment(true);
        try
        {
            TestGame.Run("click NoAds");
            Assert.True(TestGame.WaitFor(() => AccountManager.instance.playerAccount.hasPurchased && !TestGame.Run("show").Contains("[NoAds]")));

            Popups.Show(PopupID.StorePopup);
            Game.Wait(0.6f);
            TestGame.Run("click Buy3");
            // Buy3, the third pack, adds its 180 jokers to the empty stock.
            Assert.Equal(180, AccountManager.instance.GetPowerupAmount(PowerupType.Joker));
            TestGame.Run("click Close");
            Game.Wait(0.6f);

            string printed = TestGame.Capture(() =>
            {
                // Three how-to-play openings would play an interstitial on the third, as
                // HowToPlayTests shows. With NoAds bought, none is printed, and the banner stays
                // hidden once a round starts.
                for (int i = 0; i < 3; i++)
                {
                    TestGame.Run("click HowToPlay");
                    Game.Wait(0.6f);
                    TestGame.Run("click Close");
                    Game.Wait(0.6f);
                }
                TestGame.StartRound();
            });
            Assert.DoesNotContain("Ads: showing video", printed);
            Assert.False(Advertisement.Banner.isShowing);
        }
        finally
        {
            UnityPurchasing.SetTestPayment(false);
        }

        TestGame.Boot(prefs);
        // The purchase is read back after a restart on the same preferences.
        Assert.True(AccountManager.instance.playerAccount.hasPurchased);
        Assert.DoesNotContain("[NoAds]", TestGame.Run("show"));
    }
}

public class ErrorPopupTests
{
    [Fact]
    public void WithTheServerGoneACallEndsInTheErrorPopup_ItsIconSpins_TheBackKeyClosesIt()
    {
        TestGame.Start();
        TestGame.StopServer();
        TestGame.Run("click History");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("ErrorPopup")));
        // With the server stopped, the History request fails and ends in this connection message.
        Assert.Contains("Something went wrong getting your data. Is your connection active?", TestGame.Run("show"));
        ErrorPopup popup = (ErrorPopup)Popups.Get(PopupID.ErrorPopup);
        float angle = popup.fillImage.transform.localRotation.eulerAngles.z;
        Game.Wait(0.3f);
        // The icon's rotation differs after 0.3 seconds, so it is spinning.
        Assert.NotEqual(angle, popup.fillImage.transform.localRotation.eulerAngles.z);

        TestGame.Run("key escape");
        Assert.True(TestGame.WaitFor(() => !TestGame.Popup("ErrorPopup")));

        TestGame.Run("click History");
        Assert.True(TestGame.WaitFor(() => TestGame.Popup("ErrorPopup")));
        // DOTween's DOKill returns how many tweens it killed. A result of 1 shows that opening the
        // popup a second time leaves one spin tween on the icon rather than adding another.
        Assert.Equal(1, popup.fillImage.transform.DOKill());
    }
}

public class GameFinishedTests
{
    [Fact]
    public void ThePopupSlidesInWithConfetti_GoToLobbyLeavesTheGame()
    {
        TestGame.Start();
        TestGame.StartRound();
        GameFinishedPopup popup = (GameFinishedPopup)Popups.Show(PopupID.GameFinishedPopup);
        // The panel starts away from its resting place and, after 0.7 seconds, has slid to y = 0.
        Assert.NotEqual(0, popup.panel.anchoredPosition.y);
        Game.Wait(0.7f);
        Assert.Equal(0, popup.panel.anchoredPosition.y, 1);
        Assert.Contains("confetti flying", TestGame.Run("show"));

        TestGame.Run("click GoToLobby");
        Assert.True(TestGame.WaitFor(() => TestGame.Screen("MainLobby") && !TestGame.Popup("GameFinishedPopup")));
        // Going to the lobby also switches off the gameplay objects.
        Assert.False(GameplayManager.instance.gameplayObjects.activeSelf);
    }
}
