/*
 * Joker store popup that slides up, fills the four bundle labels and forwards the tier number of
 * the clicked button to the purchaser. Closing slides the panel upwards and hides it.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StorePopup : BlastsPopup
{
	public RectTransform panel;

	public Text price1;
	public Text price2;
	public Text price3;
	public Text price4;
	
	public TextMeshProUGUI amount1;
	public TextMeshProUGUI amount2;
	public TextMeshProUGUI amount3;
	public TextMeshProUGUI amount4;

	public Action onJokerPurchased;

	public override void Show()
	{
		panel.DOKill();
		panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
		panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
		SetPrices();
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
        base.Show();
	}

	private void SetPrices()
	{
		// The four amount labels take fixed texts in order, from the smallest bundle to the
		// largest.
		amount1.text = "10 Jokers";
		amount2.text = "55 Jokers";
		amount3.text = "180 Jokers";
		amount4.text = "325 Jokers";
	}

	public void OnClickPurchaseJoker(int tier)
	{
        AudioManager.Instance.PlayButtonSound();
        // The tier passed by the button goes to the purchaser unchanged, and this popup does not
        // handle the result.
        Purchaser.Instance.BuyConsumable(tier);
	}

	public override void OnEscapeKey()
	{
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupClose);
		panel.DOKill();
		panel.DOAnchorPosY(Screen.height, 0.5f).SetEase(GuiPopupManager.Instance.hideCurve).OnComplete(HideMe);
	}
}
