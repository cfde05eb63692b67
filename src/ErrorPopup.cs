/*
 * Error popup: Show scales the panel in from zero while the fill image spins without end, and
 * escape shrinks the panel back before hiding it.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

public class ErrorPopup : BlastsPopup
{
    public TextMeshProUGUI message;
    public Image fillImage;
    public Transform panel;

    public override void Show()
    {
        panel.DOKill();
        // Killing the old tweens keeps repeated Show calls from stacking endless rotations.
        fillImage.transform.DOKill();
        panel.localScale = Vector3.zero;
        fillImage.transform.DOBlendableLocalRotateBy(new Vector3(0f, 0f, 30), 0.5f).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        base.Show();
        panel.DOScale(Vector3.one, 0.5f);
    }

    public void SetMessage(string text)
    {
        message.text = text;
    }

    public override void OnEscapeKey()
    {
        panel.DOKill();
        panel.DOScale(Vector3.zero, 0.5f).OnComplete(()=> { HideMe(); });
    }
}
