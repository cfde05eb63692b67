/*
 * End-of-game popup that compares the score passed to SetGUI with the player's stored score in the
 * last tournament. It shows either a new-best layout with confetti, or the current and best scores
 * side by side. SetGUI must run before Show, because Show reads the flag it sets. Try Again counts
 * the game, may play an interstitial ad and moves to the Get Ready popup, while Lobby leaves the
 * game and closes. Closing offers the rate-us popup once per account and then calls onClose.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LoseGamePopup : BlastsPopup
{
    public RectTransform panel;
    public TextMeshProUGUI newBestScore;
    public TextMeshProUGUI currentScore;
    public TextMeshProUGUI bestScore;
    
    public GameObject bestScoreGameObject;
    public GameObject notBestScoreGameObject;
    
    public ConfettiSpawner leftConfetti;
    public ConfettiSpawner rightConfetti;
    
    public Action onClose;
    
    /// <summary>
    /// Set by SetGUI and cleared on close, so confetti plays only for the opening that follows a
    /// new best.
    /// </summary>
    private bool _isBest;

    public override void Show()
    {
        panel.DOKill();
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
        panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);

        if (_isBest)
        {
            leftConfetti.SpawnConfetti();
            rightConfetti.SpawnConfetti();
        }
        
        base.Show();
    }

    public void OnClickTryAgain()
    {
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
        
        Prefs.levelsCompletedInARow += 1;
        AdsManager.instance.CheckAndPlayNewGameNotRewardedVideo();
        
        Popups.MoveToPopUp(PopupID.GetReadyPopup);
    }

    public void OnClickGoToLobby()
    {
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
        GameplayManager.instance.LeaveStartedGame();
        OnEscapeKey();
    }

    public override void OnEscapeKey()
    {
        _isBest = false;

        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupClose);
        
        // The flag is set and saved before the rate-us popup is shown, so it is offered only on
        // the first close.
        if (!AccountManager.instance.playerAccount.hasShowedRateUsAfterLevel1)
        {
            AccountManager.instance.playerAccount.hasShowedRateUsAfterLevel1 = true;
            AccountManager.instance.Save();
            Popups.Show(PopupID.RateUsPopup);
        }
        
        panel.DOKill();
        panel.DOAnchorPosY(-Screen.height, 0.5f).SetEase(GuiPopupManager.Instance.hideCurve).OnComplete(HideMe);
    }

    public override void HideMe()
    {
        base.HideMe();
        if (onClose != null)
        {
            onClose();
        }
    }

    public void SetGUI(int myScore)
    {
        Tournament t = AccountManager.instance.playerLastTournament;
        // With no tournament stored, nothing changes and the previous layout and flag remain.
        if (t != null)
        {
            int bestLocalScore = t.GetScore(AccountManager.instance.playerAccount.id);
            // Strictly greater: matching a score, e.g. 500 against a stored 500, shows the
            // ordinary layout with both values.
            if (bestLocalScore < myScore)
            {
                _isBest = true;
                bestScoreGameObject.SetActive(true);
                notBestScoreGameObject.SetActive(false);
                newBestScore.text = myScore.ToString();
            }
            else
            {
                _isBest = false;
                notBestScoreGameObject.SetActive(true);
                bestScoreGameObject.SetActive(false);
                currentScore.text = myScore.ToString();
                bestScore.text = bestLocalScore.ToString();
            }
        }
    }
}
