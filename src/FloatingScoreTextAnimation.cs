/*
 * Shows a score label at a world point and animates it with DOTween. A public Init builds the text
 * and colour, and the private Init places, shrinks and shows the object and keeps the callback.
 * RunAnimation then grows, fades and lifts it. After the fade the object stays active but
 * invisible until Disable is called.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Points earned, shown where they were made: grows in, rises and fades out, then calls back.
/// </summary>
public class FloatingScoreTextAnimation : MonoBehaviour
{
    [Header("Animation controls")]
    public float initialDelay = 0.15f;
    public float duration = 0.8f;
    public float verticalMovement = 1f;

    [Header("Set in editor")]
    public TextMeshProUGUI scoreText;

    private Action _onComplete;

    /// <summary>
    /// Points of placed pieces, tinted with the pieces' colour.
    /// </summary>
    public void Init(int score, PieceColor color, Vector3 position, bool runAnimation, Action onComplete)
    {
        Init("+" + score, GetColor(color), position, runAnimation, onComplete);
    }

    /// <summary>
    /// Points of a blast; a multiplier above 1 is shown after them, e.g. "+20 x2".
    /// </summary>
    public void Init(int score, int multiplier, Vector3 position, bool runAnimation, Action onComplete)
    {
        // A multiplier of 1 or less adds nothing: score 20 with multiplier 1 reads "+20", and with
        // 3 reads "+20 x3"; the text stays white.
        Init("+" + score + (multiplier > 1 ? " x" + multiplier : ""), Color.white, position, runAnimation, onComplete);
    }

    private void Init(string text, Color color, Vector3 position, bool runAnimation, Action onComplete)
    {
        transform.position = position;
        // Quarter scale is where the OutBack grow to 1 starts; with runAnimation false the label
        // stays this small and the callback never fires.
        transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);

        scoreText.text = text;
        // Opaque so every fade starts from full alpha.
        scoreText.color = new Color(color.r, color.g, color.b, 1f);

        _onComplete = onComplete;

        gameObject.SetActive(true);

        if (runAnimation)
        {
            RunAnimation();
        }
    }

    private void RunAnimation()
    {
        transform.DOScale(1, initialDelay).SetEase(Ease.OutBack);
        scoreText.DOFade(0, duration).SetEase(Ease.InCubic).SetDelay(initialDelay);
        // The target is the local y read now plus verticalMovement, e.g. 2 + 1 = 3, and the rise
        // starts after initialDelay together with the fade.
        transform.DOLocalMoveY(transform.localPosition.y + verticalMovement, duration, false).SetEase(Ease.OutCubic).SetDelay(initialDelay);
        // Fires at initialDelay + duration, 0.95 s by default, when the fade and rise end;
        // DelayedCall ignores time scale by default while the tweens follow it.
        DOVirtual.DelayedCall(duration + initialDelay, () =>
        {
            _onComplete?.Invoke();
        });
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Colours not listed fall back to white.
    /// </summary>
    private Color GetColor(PieceColor pieceColor)
    {
        switch (pieceColor)
        {
            case PieceColor.Blue:
                return new Color32(81, 95, 220, 255);
            case PieceColor.CamouflageGreen:
                return new Color32(105, 160, 101, 255);
            case PieceColor.LightBlue:
                return new Color32(70, 171, 223, 255);
            case PieceColor.LightOrange:
                return new Color32(225, 130, 64, 255);
            case PieceColor.Pink:
                return new Color32(219, 84, 109, 255);
            case PieceColor.Purple:
                return new Color32(148, 98, 221, 255);
            case PieceColor.Yellow:
                return new Color32(237, 180, 44, 255);
            default:
                return Color.white;
        }
    }
}
