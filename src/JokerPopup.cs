/*
 * A popup that only slides its panel up from below the screen on Show and back down on Escape,
 * hiding itself when the closing tween finishes.
 */
using DG.Tweening;
using UnityEngine;

public class JokerPopup : BlastsPopup
{
	public RectTransform panel;

	public override void Show()
	{
		panel.DOKill();
		panel.anchoredPosition = new Vector2(panel.anchoredPosition.x, -Screen.height);
		panel.DOAnchorPosY(0f, 0.5f).SetEase(GuiPopupManager.Instance.showCurve);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupOpen);
        base.Show();
	}
	
	public override void OnEscapeKey()
	{
        AudioManager.Instance.PlaySoundFX(AudioClipId.ButtonClose);
        AudioManager.Instance.PlaySoundFX(AudioClipId.PopupClose);
        panel.DOKill();
		panel.DOAnchorPosY(-Screen.height, 0.5f).SetEase(GuiPopupManager.Instance.hideCurve).OnComplete(HideMe);
	}
}
