/*
 * Makes a sprite shine in a repeating cycle with DOTween. It scales the sprite toward scaleValue
 * while fading it in, holding, and fading it out, then waits fadeOutStaticDuration and starts
 * again. A local counter waits for both the scale tween and the fade chain to finish before each
 * restart. StopAnimation cancels the cycle and returns the sprite to an invisible, unit-scale
 * resting state.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class SpriteShardShineAnimation : MonoBehaviour
{
    public SpriteRenderer mySpriteRenderer;
    public bool playOnEnable;

    [Header("Fade in animation")]
    public float fadeInDuration;
    public float fadeInStaticDuration;
    public Ease fadeInEase;

    [Header("Fade out animation")]
    public float fadeOutDuration;
    public float fadeOutStaticDuration;
    public Ease fadeOutEase;

    [Header("Scale animation")]
    public float scaleValue;
    public float scaleDuration;
    public Ease scaleEase;

    [Header("Other params")]
    public float minDelay;
    public float maxDelay;

    private bool _canceled;

    private void OnEnable()
    {
        if (playOnEnable)
        {
            // Only the first cycle after enabling gets a delay, drawn from minDelay and maxDelay;
            // restarts call PlayAnimation with none.
            PlayAnimation(RandomGenerator.Random(minDelay, maxDelay));
        }
    }

    [ContextMenu("PlayAnimation")]
    public void PlayAnimation(float initialDelay = 0)
    {
        // Example: scaleDuration 0.5, fadeInDuration 0.3, fadeInStaticDuration 0.2,
        // fadeOutDuration 0.3 and no delay. The scale ends at 0.5 and the fade chain at 0.8, so
        // the counter reaches zero at 0.8 and the next cycle starts fadeOutStaticDuration later.
        int remainingFirstTweens = 2;
        Action onFirstTweensFinished = delegate 
        {
            remainingFirstTweens--;
            if (remainingFirstTweens <= 0 && !_canceled)
            {
                // StopAnimation sets _canceled, which blocks the restart; a delayed call that is
                // already scheduled is not killed by DOKill on the renderer, so it checks again.
                DOVirtual.DelayedCall(fadeOutStaticDuration, delegate { if (!_canceled) PlayAnimation(); });
            }
        };

        // Cleared on each start so that a cycle stopped earlier can be played again.
        _canceled = false;
        mySpriteRenderer.transform.DOScale(scaleValue, scaleDuration).SetEase(scaleEase).OnComplete(delegate
        {
            onFirstTweensFinished();
        });
        mySpriteRenderer.DOFade(1, fadeInDuration).SetEase(fadeInEase).SetDelay(initialDelay).OnComplete(delegate
        {
            mySpriteRenderer.DOFade(0, fadeOutDuration).SetEase(fadeOutEase).SetDelay(fadeInStaticDuration).OnComplete(delegate
            {
                onFirstTweensFinished();
            });
        });
    }

    [ContextMenu("StopAnimation")]
    public void StopAnimation()
    {
        _canceled = true;

        mySpriteRenderer.DOKill();
        mySpriteRenderer.transform.DOKill();
        // White with zero alpha, so the shard stays hidden until the next fade-in.
        mySpriteRenderer.color = new Color(1, 1, 1, 0);
        mySpriteRenderer.transform.localScale = Vector3.one;
    }
}
