/*
 * Main lobby screen that shows the player's tournament status, medal counts, sound toggle and menu
 * buttons. Show reports the best score to the leaderboard, refreshes each panel and starts a
 * sparkle sound that repeats every six seconds, which the Play button cancels. Update redraws the
 * tournament panel every frame, so the countdown ticks and a tournament that has closed is caught.
 * A closed tournament's reference is cleared, and its results are fetched once, guarded by a saved
 * flag, to open the reward popup.
 */
using System.Collections.Generic;
using GooglePlayGames;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class MainLobbyScreen : BlastsScreen
{
    [Space, Header("Tournaments")]
    public TextMeshProUGUI tournamentInProgressName;
    public TextMeshProUGUI tournamentInProgressRemainingTime;
    public TextMeshProUGUI firstTournamentMessage;
    public TextMeshProUGUI bestScore;
    public TextMeshProUGUI goldMedals;
    public TextMeshProUGUI silverMedals;
    public TextMeshProUGUI bronzeMedals;
    public GameObject currentBest;

    public GameObject currentTournamentGameObject;

    [Space, Header("Sound")]
    public Image soundImage;

    public Sprite soundOnSprite;
    public Sprite soundOffSprite;

    [Space, Header("Play")]
    public GameObject playButton;

    [Space, Header("Ads")]
    public GameObject noAdsGameObject;

    /// <summary>
    /// Runs every frame, which keeps the remaining-time label current and catches a tournament that
    /// closes while the lobby is open.
    /// </summary>
    private void Update()
    {
        SetCurrentTournamentGUI();
    }

    private void Start()
    {
        // A finished joker ad restarts the sparkle loop.
        AdsManager.instance.onJokerAdFinished += InvokeParticlesSound;
    }

    public override void Show()
    {
        AdsManager.instance.HideBanner();
        Social.ReportScore(AccountManager.instance.CalculateMaxScore(), "YOUR_LEADERBOARD_ID", null);
        // The no-ads button shows only for accounts without a purchase.
        noAdsGameObject.SetActive(!AccountManager.instance.playerAccount.hasPurchased);

        SetSoundGUI();
        SetCurrentTournamentGUI();
        SetCups();
        base.Show();
        InvokeParticlesSound();
    }

    private void InvokeParticlesSound()
    {
        // CancelInvoke drops every pending invoke on this component, so calls from Show and from
        // the ad callback never run two loops at once. The sound plays at once and then every 6
        // seconds.
        CancelInvoke();
        InvokeRepeating("PlayParticlesSound", 0f, 6f);
    }

    private void PlayParticlesSound()
    {
        // A tick that comes while the lobby is inactive is skipped without stopping the repeat.
        if(gameObject.activeInHierarchy)
            AudioManager.Instance.PlaySparklesSound();
    }

    private void SetCups()
    {
        goldMedals.text = "x" + AccountManager.instance.playerAccount.goldMedals.ToString();
        bronzeMedals.text = "x" + AccountManager.instance.playerAccount.bronzeMedals.ToString();
        silverMedals.text = "x" + AccountManager.instance.playerAccount.silverMedals.ToString();
    }

    private void SetCurrentTournamentGUI()
    {
        Tournament lastTournament = AccountManager.instance.playerLastTournament;
        // Cleared on each call, so the hint appears only in the no-tournament branch.
        firstTournamentMessage.text = string.Empty;
        if (lastTournament != null)
        {
            if (!lastTournament.IsTournamentClosed())
            {
                // Uses the last three characters of the id, so an id ending in 123 shows #123; the
                // id must be at least three characters long.
                tournamentInProgressName.text = "Tournament " + lastTournament.GetTournamentName() + " #" + lastTournament.id.Substring(lastTournament.id.Length - 3, 3);
                tournamentInProgressRemainingTime.text = StringFormatter.GetTime_MMSS(lastTournament.GetRemainingSeconds());
                bestScore.text = lastTournament.GetScore(AccountManager.instance.playerAccount.id).ToString();
                currentBest.SetActive(true);
                currentTournamentGameObject.SetActive(true);
            }
            else
            {
                // Clearing the reference sends later frames to the no-tournament branch, so this
                // block runs once per closed tournament.
                AccountManager.instance.playerLastTournament = null;
                currentBest.SetActive(false);
                currentTournamentGameObject.SetActive(false);
                if (Prefs.rewardClaimed == 0)
                {
                    TournamentsAPICalls.GetLastTournamentResults(
                        OnLastTournamentResultsReceived,
                        (fail) => { ((ErrorPopup)Popups.Show(PopupID.ErrorPopup)).SetMessage("Something went wrong getting your data. Is your connection active?"); });
                    // The flag is set as soon as the request starts, before either callback runs,
                    // so the next frame or a failure does not send it again.
                    Prefs.rewardClaimed = 1;
                }
                    
            }
        }
        else
        {
            firstTournamentMessage.text = Prefs.firstTournamentPlayed == 0 ? "Click here to start your first tournament" : "Join a new tournament";
            currentBest.SetActive(false);
            currentTournamentGameObject.SetActive(false);
        }
    }

    private void OnLastTournamentResultsReceived(Account user,Tournament lastTournament)
    {
        // The server account replaces the local one before the popup opens; the medal labels
        // change only on the next SetCups.
        AccountManager.instance.playerAccount = user;
        ((TournamentRewardPopup) Popups.Show(PopupID.TournamentRewardPopup)).SetGUI(lastTournament);
    }

    private void SetSoundGUI()
    {
        // 1 means sound on; any other value shows the muted sprite.
        if (Prefs.appAudioActive == 1) soundImage.sprite = soundOnSprite;
        else soundImage.sprite = soundOffSprite;
    }

    #region Button Callbacks

    public void OnClickPlay()
    {
        // Stops the sparkle loop before leaving the lobby.
        CancelInvoke();
        Navigation.MoveToScreenById(ScreenID.Gameplay);

        // A null or empty username sends the player to name selection instead of the get-ready
        // popup.
        if (string.IsNullOrEmpty(AccountManager.instance.playerAccount.username))
        {
            Popups.Show(PopupID.SelectNamePopup);
        }
        else
        {
            Popups.Show(PopupID.GetReadyPopup);
        }
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonPlay);
    }

    public void OnClickSound()
    {
        // Flips between 1 and 0, and both SetSoundGUI and the mute calls read that value.
        Prefs.appAudioActive = (Prefs.appAudioActive == 1) ? 0 : 1;

        if (Prefs.appAudioActive == 1)
        {
            soundImage.sprite = soundOnSprite;
            AudioManager.Instance.UnmuteFXAudioSources();
        }
        else
        {
            soundImage.sprite = soundOffSprite;
            AudioManager.Instance.MuteFXAudioSources();
        }

        SetSoundGUI();

        AudioManager.Instance.PlayButtonSound();
    }

    public void OnClickHowToPlay()
    {
        AudioManager.Instance.PlayButtonSound();

        // Incremented before the ad check, so that call sees the new count.
        Prefs.levelsCompletedInARow++;
        AdsManager.instance.CheckAndPlayNewGameNotRewardedVideo();
        Popups.Show(PopupID.HowToPlayPopup);
    }

    public void OnClickTournamentHistory()
    {
        AudioManager.Instance.PlayButtonSound();
        TournamentsAPICalls.GetMyTournaments(
            OnMyTournamentsReceived,
            (fail) => { ((ErrorPopup)Popups.Show(PopupID.ErrorPopup)).SetMessage("Something went wrong getting your data. Is your connection active?"); });
    }

    private void OnMyTournamentsReceived(List<Tournament> tournaments)
    {
        // A null list means there is no history; an empty list still opens the popup with no rows.
        // Rows are built before Show.
        if (tournaments != null)
        {
            ((TournamentHistoricPopup) Popups.Get(PopupID.TournamentHistoryPopup)).SetGUI(tournaments);
            Popups.Show(PopupID.TournamentHistoryPopup);
        }
        else
        {
            ((ErrorPopup) Popups.Show(PopupID.ErrorPopup)).SetMessage("You haven't been in a tournament yet!");
        }
    }

    public void OnClickHallOfFame()
    {
        Social.ReportScore(AccountManager.instance.CalculateMaxScore(), "YOUR_LEADERBOARD_ID", CanShowLeaderboards);
    }
    /// <summary>
    /// Shows the leaderboard whether or not the score report succeeded; the cast requires Play
    /// Games to be the active social platform.
    /// </summary>
    private void CanShowLeaderboards(bool b)
    {
        ((PlayGamesPlatform)Social.Active).ShowLeaderboardUI("YOUR_LEADERBOARD_ID", null);
        AudioManager.Instance.PlayButtonSound();
    }

    public void OnClickRateUs()
    {
        AudioManager.Instance.PlayButtonSound();
        UnityEngine.Application.OpenURL(Constants.ANDROID_APP_LINK);
    }

    public void OnClickNoAds()
    {
        AudioManager.Instance.PlayButtonSound();
        Purchaser.Instance.BuyNonConsumable();
    }
    #endregion
}
