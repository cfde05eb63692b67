/*
 * Pause menu that slides up over the game, shows the remaining time every frame and toggles sound
 * effects. Retry and Main Lobby do not act at once: they slide up a confirmation panel and record
 * the pending action in confirmState. Confirm then runs that action before sliding the panel away.
 * Both actions report the current score to the tournament service. Retry moves straight to the Get
 * Ready popup without waiting, while going to the lobby leaves the game only after the report
 * succeeds.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PausePopup : BlastsPopup
{
    public RectTransform panel;
    public TextMeshProUGUI timeLabel;
    public GameObject confirmPanel;
    public RectTransform confirmSubPanel;

    [Space]
    [Header("Sound")]
    public Image soundImage;
    public Sprite soundOn;
    public Sprite soundOff;

    /// <summary>
    /// 0 means no pending choice, 1 means Retry and 2 means going to the lobby. Cancel resets it to
    /// 0, while Confirm leaves it as it was.
    /// </summary>
    private int confirmState = 0;

    private void Update()
    {
        // Runs every frame while the popup is active, so the label is refreshed each frame from
        // GameplayManager.
        RefreshTimerGUI();
    }

    public override void Show()
    {
        confirmPanel.SetActive(false);
        panel.DOKill();
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
        panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        if (Prefs.appAudioActive == 1)
        {
            soundImage.sprite = soundOn;
        }
        else
        {
            soundImage.sprite = soundOff;
        }
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
        base.Show();
    }

    private void RefreshTimerGUI()
    {
        // Rounding up turns 59.2 remaining seconds into 60 before formatting, so a fraction of a
        // second left still counts.
        timeLabel.text = StringFormatter.GetTime_MMSS((int) System.Math.Ceiling(GameplayManager.instance.GetRemainingSeconds()));
    }

    public void OnClickResume()
    {
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
        OnEscapeKey();
    }

    public void OnClickSound()
    {
        // Flips the stored setting between 1 and 0, then mutes or unmutes the effect sources to
        // match.
        Prefs.appAudioActive = Prefs.appAudioActive == 1 ? 0 : 1;
        if (Prefs.appAudioActive == 1)
        {
            soundImage.sprite = soundOn;
            AudioManager.Instance.UnmuteFXAudioSources();
        }
        else
        {
            soundImage.sprite = soundOff;
            AudioManager.Instance.MuteFXAudioSources();
        }

        AudioManager.Instance.PlayButtonSound();
    }

    public void OnClickConfirm()
    {
        // Any other state, such as 0, only hides the confirmation panel.
        switch (confirmState)
        {
            case 1:
                Retry();
                break;
            case 2:
                OnClickGoToLobby();
                break;
            default:
                break;
        }
        
        confirmSubPanel.DOKill();
        confirmSubPanel.DOAnchorPosY(Screen.height, 0.5f).SetEase(GuiPopupManager.Instance.hideCurve).OnComplete(() =>
            {
                confirmPanel.SetActive(false);
            });
    }

    public void OnClickRetry()
    {
        // Starts the sub-panel one screen height below before sliding it to 0.
        confirmSubPanel.anchoredPosition = new Vector2(confirmPanel.GetComponent<RectTransform>().anchoredPosition.x, -Screen.height);
        confirmSubPanel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        confirmState = 1;
        confirmPanel.SetActive(true);
    }

    public void OnClickMainLobby()
    {
        confirmSubPanel.anchoredPosition = new Vector2(confirmPanel.GetComponent<RectTransform>().anchoredPosition.x, -Screen.height);
        confirmSubPanel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        confirmState = 2;
        confirmPanel.SetActive(true);
    }

    public void OnClickCancel()
    {
        confirmSubPanel.DOKill();
        confirmSubPanel.DOAnchorPosY(Screen.height, 0.5f).SetEase(GuiPopupManager.Instance.hideCurve).OnComplete(() =>
        {
            confirmPanel.SetActive(false);
        });
        confirmState = 0;
    }

    public void Retry()
    {
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);

        // The success callback is null, and the move to Get Ready below does not wait for this
        // report.
        TournamentsAPICalls.ReportScore(
            AccountManager.instance.playerAccount.lastTournamentPlayedId,
            GameplayManager.instance.scoreController.score, null, fail =>
            {
                ErrorPopup popup = (ErrorPopup) Popups.Show(PopupID.ErrorPopup);
                popup.SetMessage("Something went wrong uploading your score. Is your connection active?");
            });
        
        Prefs.levelsCompletedInARow += 1;
        AdsManager.instance.CheckAndPlayNewGameNotRewardedVideo();
        
        Popups.MoveToPopUp(PopupID.GetReadyPopup);
    }

    public void OnClickGoToLobby()
    {
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
        
        Prefs.levelsCompletedInARow += 1;
        AdsManager.instance.CheckAndPlayNewGameNotRewardedVideo();

        // Unlike Retry, leaving waits for the report: OnScoreReported leaves the game and closes
        // the popup, while a failure only shows an error and keeps the popup open.
        TournamentsAPICalls.ReportScore(
            AccountManager.instance.playerAccount.lastTournamentPlayedId,
            GameplayManager.instance.scoreController.score,
            OnScoreReported,
            fail =>
            {
                ErrorPopup popup = (ErrorPopup) Popups.Show(PopupID.ErrorPopup);
                popup.SetMessage("Something went wrong uploading your score. Is your connection active?");
            });
    }

    private void OnScoreReported(Tournament currentTournament)
    {
        GameplayManager.instance.LeaveStartedGame();
        OnEscapeKey();
    }

    public override void OnEscapeKey()
    {
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupClose);
        panel.DOKill();
        panel.DOAnchorPosY(Screen.height, 0.5f).SetEase(GuiPopupManager.Instance.hideCurve).OnComplete(HideMe);
    }
}
