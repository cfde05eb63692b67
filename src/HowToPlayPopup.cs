/*
 * Runs a paged tutorial inside a popup that slides up from below. A single index, reset to 0 on
 * Show, drives both the slider position and the indicator images. Each Next or Previous click
 * changes the index by one and then refreshes the buttons and the slider. Closing slides the panel
 * down, hides it and calls onClose.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HowToPlayPopup : BlastsPopup
{
    public RectTransform panel;
    public System.Action onClose;
    public List<GameObject> slides;
    public List<Image> slideRadios;
    public Sprite radioOn;
    public Sprite radioOff;

    public Transform slider;
    public Button nextButton;
    public Button previousButton;

    /// <summary>
    /// Index into slides and slideRadios. The Previous and Next buttons are disabled at the ends,
    /// so clicks keep it between 0 and slides.Count - 1.
    /// </summary>
    private int _currentSlide = 0;

    public override void Show()
    {
        panel.DOKill();
        panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
        panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        _currentSlide = 0;
        RefreshSliderButtons();
        RefreshSlider(true);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
        base.Show();
    }

    public void OnClickNext()
    {
        _currentSlide++;
        RefreshSliderButtons();
        RefreshSlider(false);
        AudioManager.Instance.PlaySoundFX(AudioClipId.TutorialSlide);
    }

    public void OnClickPrevious()
    {
        _currentSlide--;
        RefreshSliderButtons();
        RefreshSlider(false);
        AudioManager.Instance.PlaySoundFX(AudioClipId.TutorialSlide);
    }

    private void RefreshSlider(bool isShow)
    {
        // On Show the move is instant, so the popup does not animate from the slide that was last
        // viewed.
        float time = isShow ? 0 : 0.5f;
        slider.DOKill();
        // Each slide is 1200 units wide, so slide 2 sits at local x = -2400.
        slider.DOLocalMoveX(_currentSlide * 1200 * -1, time);
    }

    private void RefreshSliderButtons()
    {
        previousButton.interactable = _currentSlide > 0;
        nextButton.interactable = _currentSlide < slides.Count - 1;
        foreach (Image image in slideRadios)
        {
            image.sprite = radioOff;
        }
        slideRadios[_currentSlide].sprite = radioOn;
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
