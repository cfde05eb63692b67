/*
 * End-of-game popup: Show slides the panel up from one screen height below, using the popup
 * manager's show curve, and fires every confetti spawner when it lands. Escape and the lobby
 * button both slide it back down with the hide curve, then hide it and raise onClose.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class GameFinishedPopup: BlastsPopup
{
    public RectTransform panel;

    public List<ConfettiSpawner> confettiSpawners;

    public Action onClose;

    public override void Show()
    {
        // Killing first stops a pending slide-out from calling HideMe after a reopen.
        panel.DOKill();
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
        panel.DOAnchorPosY(0, 0.5f).SetEase(GuiPopupManager.Instance.showCurve).OnComplete(ShotConfetti);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
        base.Show();
    }

    private void ShotConfetti()
    {
        foreach (ConfettiSpawner spawner in confettiSpawners)
        {
            spawner.SpawnConfetti();
        }
    }

    public void OnClickGoToLobby()
    {
        AudioManager.Instance.PlayButtonSound();
        // The game is left before the closing slide starts.
        GameplayManager.instance.LeaveStartedGame();
        OnEscapeKey();
    }

    public override void OnEscapeKey()
    {
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupClose);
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
}
