/*
 * Name-entry popup whose confirm button is enabled each frame only while the input field has text.
 * Submitting sends the name to the accounts service and, on success, moves to the Get Ready popup.
 * On failure an error popup is shown and this one stays open. Closing slides the panel down and
 * calls onClose.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SelectNamePopup : BlastsPopup
{
	public RectTransform panel;
	public InputField inputName;
	public Button letsGoButton;
    public Action onClose;

	private bool _hasSeenAd;

    private void Update()
    {
        letsGoButton.interactable = !string.IsNullOrEmpty(inputName.text);
    }

    public override void Show()
	{
		_hasSeenAd = false;
		panel.DOKill();
		panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
		panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
        base.Show();
    }

	public void OnClickSelectName()
	{
		// Repeats the empty check because the button state is refreshed only in Update.
		if (!string.IsNullOrEmpty(inputName.text))
		{
			AccountsAPICalls.SelectAccountName(inputName.text, OnNameSelected, fail =>
			{
				ErrorPopup popup = (ErrorPopup) Popups.Show(PopupID.ErrorPopup);
				popup.SetMessage("Something went wrong. Is your connection active?");
			});
		}
	}

	private void OnNameSelected()
	{
		Popups.MoveToPopUp(PopupID.GetReadyPopup);
	}

	public override void OnEscapeKey()
	{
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
