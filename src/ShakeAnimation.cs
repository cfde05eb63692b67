/*
 * Shakes a target's position, rotation and scale with DOTween. Each shake starts on enable when
 * its flag is set, or on demand from code or the context menu. Every started shake increments a
 * shared counter and decrements it on completion. onComplete fires once the counter returns to
 * zero, that is, when all shakes running together have finished.
 */
using DG.Tweening;
using System;
using UnityEngine;

public class ShakeAnimation : MonoBehaviour
{
    public Transform target;

    [Header("Position shake parameters")]
    public bool playPositionShakeOnEnable;
    public float positionShakeDuration;
    public Vector3 positionStrength;
    public int positionVibrato;
    public float positionRandomness;
    public bool positionFadeOut;
    public int positionLoops;

    private Tween _positionTween;

    [Header("Rotation shake parameters")]
    public bool playRotationShakeOnEnable;
    public float rotationShakeDuration;
    public Vector3 rotationStrength;
    public int rotationVibrato;
    public float rotationRandomness;
    public bool rotationFadeOut;
    public int rotationLoops;

    private Tween _rotationTween;

    [Header("Scale shake parameters")]
    public bool playScaleShakeOnEnable;
    public float scaleShakeDuration;
    public Vector3 scaleStrength;
    public int scaleVibrato;
    public float scaleRandomness;
    public bool scaleFadeOut;
    public int scaleLoops;

    private Tween _scaleTween;

    public Action onComplete;

    /// <summary>
    /// Counts started shakes that have not yet completed. A loops value of -1 makes a shake
    /// infinite, so its completion never arrives and the counter never returns to zero.
    /// </summary>
    private int _tweensActive = 0;

    private void OnEnable()
    {
        if (playPositionShakeOnEnable)
        {
            PlayPositionShake();
        }

        if (playRotationShakeOnEnable)
        {
            PlayRotationShake();
        }

        if (playScaleShakeOnEnable)
        {
            PlayScaleShake();
        }
    }

    [ContextMenu("StopAllTweens")]
    public void StopAllTweens()
    {
        // Kill(true) completes each tween before killing it, leaving the target at the tween's end
        // state instead of mid-shake.
        _positionTween?.Kill(true);
        _rotationTween?.Kill(true);
        _scaleTween?.Kill(true);
    }

    [ContextMenu("PlayPositionShake")]
    public void PlayPositionShake()
    {
        _tweensActive++;
        // Snapping is off, so positions stay fractional. SetLoops repeats the shake positionLoops
        // times, and OnComplete fires only after the last loop ends.
        _positionTween = target.DOShakePosition(positionShakeDuration, positionStrength, positionVibrato, positionRandomness, false, positionFadeOut).SetLoops(positionLoops).OnComplete(OnTweenCompleted);
    }

    [ContextMenu("PlayRotationShake")]
    public void PlayRotationShake()
    {
        _tweensActive++;
        _rotationTween = target.DOShakeRotation(rotationShakeDuration, rotationStrength, rotationVibrato, rotationRandomness, rotationFadeOut).SetLoops(rotationLoops).OnComplete(OnTweenCompleted);
    }
    
    [ContextMenu("PlayScaleShake")]
    public void PlayScaleShake()
    {
        _tweensActive++;
        _scaleTween = target.DOShakeScale(scaleShakeDuration, scaleStrength, scaleVibrato, scaleRandomness, scaleFadeOut).SetLoops(scaleLoops).OnComplete(OnTweenCompleted);
    }

    private void OnTweenCompleted()
    {
        _tweensActive--;

        // Example: position and scale shakes started together bring the count to 2. The first to
        // finish drops it to 1, and only the second fires onComplete.
        if (_tweensActive == 0)
        {
            onComplete?.Invoke();
        }
    }
}
