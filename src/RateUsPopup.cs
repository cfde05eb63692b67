/*
 * Star-rating popup. Show preselects 4 stars, and each star click enables that many star images
 * and disables the rest. Rate asks to confirm opening the store page for 4 or 5 stars, or just
 * closes for 3 or fewer. Every close path ends in the slide-down and then onClose.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RateUsPopup : BlastsPopup
{
    public RectTransform panel;
    public List<Image> starsImages;
    public GameObject confirmPanel;
    public Action onClose;

    private int _selectedStars = 5;

    public override void Show()
    {
        confirmPanel.SetActive(false);
        panel.DOKill();
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
        panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
        
        OnClickRateUs(4);
        base.Show();
    }

    public void OnClickRateUs(int stars)
    {
        // Stars below the chosen count are enabled and the rest up to the fifth are disabled; with
        // 0, all five are off.
        for (int i=0; i<stars; i++)
        {
            starsImages[i].enabled = true;
        }

        for (int i = stars; i < 5; i++)
        {
            starsImages[i].enabled = false;
        }

        if (stars > 0)
        {
            AudioManager.Instance.PlaySoundFX(AudioClipId.TutorialSlide);
        }

        _selectedStars = stars;
    }

    public void OnClickRate()
    {
        AudioManager.Instance.PlayButtonSound();
        
        if (_selectedStars > 3)
        {
            confirmPanel.SetActive(true);
        }
        else
        {
            OnEscapeKey();
        }
    }

    public void OnClickCancelConfirmation()
    {
        OnEscapeKey();
    }

    public void OnClickConfirmRating()
    {
        // The store link opens before the popup closes. Both Confirm and Cancel on the
        // confirmation close the whole popup.
        Application.OpenURL(Constants.ANDROID_APP_LINK);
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
