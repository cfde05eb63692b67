/*
 * Animates a multiplier piece through DOTween: a countdown blink, an appear, a blast and a vanish.
 * Blink, appear, blast and vanish each set the two outline sprites' visibility first, showing them
 * only for the blast. Each also kills any running punch sequence, so a new animation never
 * overlaps the blink. The blink takes its tuning from Inspector lists indexed by remaining turns.
 * The blast and vanish take theirs from private fields and Inspector values. Completion is
 * reported through onAnimationEnded.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class MultiplierGraphicsController : PieceSpriteController
{
    #region General
        
    /// <summary>
    /// Both outlines get the same sprite but animate on staggered timings in DestroyPieceByBlast.
    /// </summary>
    public SpriteRenderer blastOutline1;
    public SpriteRenderer blastOutline2;

    /// <summary>
    /// The lists are read from the end by remaining turns: with three entries, one turn left reads
    /// index 2 and three turns left read index 0. Every list needs at least as many entries as the
    /// largest turn count passed in.
    /// </summary>
    [Header("Disappearing animations values")]
    public List<Vector3> disappearing_punches;
    public List<float> disappearing_durations;
    public List<int> disappearing_vibratos;
    public List<float> disappearing_elasticities;
    public List<float> disappearing_delays;
    public List<int> disappearing_fadeAmounts;
    public List<float> disappearing_fades;
    public List<Ease> disappearing_fadeOutEasing;
    public List<Ease> disappearing_fadeInEasing;

    Tween _currentBlinkTween;
    Sequence _blastSequence;
    /// <summary>
    /// Holds the running blink so later animations can kill it; it is null when no blink is
    /// running.
    /// </summary>
    Sequence _punchSequence;

    /// <summary>
    /// The cast throws if the piece holds another data type.
    /// </summary>
    public MultiplierPieceData multiplierPieceData
    {
        get { return (MultiplierPieceData)pieceData; }
    }

    /// <summary>
    /// All three sprites are looked up by the current multiplier, so a refresh keeps the piece and
    /// both outlines matched.
    /// </summary>
    protected override void RefreshSprite()
    {
        mySpriteRenderer.sprite = SpritesManager.instance.GetMultiplierPieceSprite(multiplierPieceData.multiplier);
        blastOutline1.sprite = SpritesManager.instance.GetMultiplierBlastSprite(multiplierPieceData.multiplier);
        blastOutline2.sprite = SpritesManager.instance.GetMultiplierBlastSprite(multiplierPieceData.multiplier);
    }

    #endregion General

    #region Multimodel Animation Logic

    public void BlinkAnimation()
    {
        SetBlastObjectsEnabled(false);

        KillPunchTween();
        // Only 1 to 3 remaining turns blink. At 0, or at 4 and above, the blink stays stopped.
        if (multiplierPieceData.remainingTurns < 4 && multiplierPieceData.remainingTurns > 0)
        {
            PlayPunchRotationAnimation(multiplierPieceData.remainingTurns);
        }
    }

    private void PlayPunchRotationAnimation(int remainingTurns)
    {
        KillPunchTween();

        // A killed sequence leaves its color tween mid-way, so the tint is reset first.
        mySpriteRenderer.color = Color.white;

        Vector3 disappearing_punch = disappearing_punches[disappearing_punches.Count - remainingTurns];
        float disappearing_duration = disappearing_durations[disappearing_durations.Count - remainingTurns];
        int disappearing_vibrato = disappearing_vibratos[disappearing_vibratos.Count - remainingTurns];
        float disappearing_elasticity = disappearing_elasticities[disappearing_elasticities.Count - remainingTurns];
        float disappearing_delay = disappearing_delays[disappearing_delays.Count - remainingTurns];
        int disappearing_fadeAmount = disappearing_fadeAmounts[disappearing_fadeAmounts.Count - remainingTurns];
        float disappearing_fade = disappearing_fades[disappearing_fades.Count - remainingTurns];
        Ease disappearing_fadeOutEase = disappearing_fadeOutEasing[disappearing_fadeOutEasing.Count - remainingTurns];
        Ease disappearing_fadeInEase = disappearing_fadeInEasing[disappearing_fadeInEasing.Count - remainingTurns];

        // Each loop waits delay/2, punches for the duration, then waits another delay/2. For
        // example, with a delay of 0.4 and a duration of 1, the punch runs from 0.2 to 1.2 and the
        // loop ends at 1.4.
        _punchSequence = DOTween.Sequence()
            .AppendInterval(disappearing_delay * 0.5f)
            .Insert(disappearing_delay * 0.5f, mySpriteRenderer.transform.DOPunchRotation(disappearing_punch, disappearing_duration, disappearing_vibrato, disappearing_elasticity));

        // Any positive fadeAmount turns the pulse on; the target alpha comes from
        // disappearing_fade.
        if (disappearing_fadeAmount > 0)
        {
            // The pulse splits (duration + delay) into halves: with the example values it fades
            // out from 0 to 0.7 and back in from 0.7 to 1.4, so the trailing interval stretches
            // the loop to 1.6.
            _punchSequence.Insert(0, mySpriteRenderer.DOColor(new Color(1f, 0.5823f, 0.4858f, disappearing_fade), (disappearing_duration + disappearing_delay) * 0.5f).SetEase(disappearing_fadeOutEase));

            _punchSequence.Insert((disappearing_duration + disappearing_delay) * 0.5f, mySpriteRenderer.DOColor(Color.white, (disappearing_duration + disappearing_delay) * 0.5f).SetEase(disappearing_fadeInEase));
        }

        // Positive turns give -1 loops, which repeat until KillPunchTween; only zero or fewer
        // turns run once and reach OnComplete.
        _punchSequence
            .AppendInterval(disappearing_delay * 0.5f)
            .SetLoops(remainingTurns <= 0 ? 1 : -1)
            .OnKill(() => {
                // Restores an upright sprite when a blink is cut off mid-punch.
                mySpriteRenderer.transform.localRotation = Quaternion.identity;
            })
            .OnComplete(() => {
                this.onAnimationEnded.SafeInvoke();
            })
            .Play();
    }

    protected void KillPunchTween()
    {
        if (_punchSequence != null)
        {
            _punchSequence.Kill();
            _punchSequence = null;
        }
    }

    /// <summary>
    /// The piece grows from 0.3 to full scale with an overshoot and fades in over half that time.
    /// The callback sits on the 0.3 s scale tween because it ends last.
    /// </summary>
    public override void AppearAnimation()
    {
        SetBlastObjectsEnabled(false);

        KillPunchTween();

        transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        mySpriteRenderer.color = new Color(1f, 1f, 1f, 0f);

        mySpriteRenderer.DOFade(1f, 0.15f).SetEase(Ease.OutCubic);
        transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).OnComplete(() => {
            if (onAnimationEnded != null)
            {
                onAnimationEnded();
            }
        });
    }

    public override void DestroyPieceByBlast()
    {
        SetBlastObjectsEnabled(true);

        KillPunchTween();

        blastOutline1.color = new Color(1f, 1f, 1f, 0f);
        blastOutline2.color = blastOutline1.color;

        blastOutline1.transform.localScale = Vector3.one;
        blastOutline2.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        // Outline 1 fades in from 0 to 0.2 s, then fades out and doubles in size from 0.2 to 0.4
        // s. Outline 2 fades in from 0.1 to 0.3 s, scales from 0.2 to 0.65 s and fades out from
        // 0.4 to 0.6 s. The gem grows to 1.5 from 0.2 to 0.8 s and fades from 0.3 to 0.8 s, so the
        // callback fires at 0.8 s.
        _blastSequence = DOTween.Sequence()
            .Append(blastOutline1.DOFade(1f, fadeIn1Duration))
            .Append(blastOutline1.DOFade(0f, fadeOut1Duration).SetEase(fadeOutEase))
            .Insert(fadeIn1Duration, blastOutline1.transform.DOScale(2f, fadeOut1Duration).SetEase(scaleEase))

            .Insert(fadeIn1Duration + fadeOut1Duration * 0.5f - fadeIn2Duration, blastOutline2.DOFade(1f, fadeIn2Duration))
            .Insert(fadeIn1Duration + shine2Delay, blastOutline2.DOFade(0f, fadeOut2Duration).SetEase(fadeOutEase))
            .Insert(fadeIn1Duration + shine2Delay - fadeIn2Duration, blastOutline2.transform.DOScale(2f, scale2Duration).SetEase(scaleEase))

            .Insert(fadeIn1Duration + shine2Delay - fadeIn2Duration * 0.5f, mySpriteRenderer.DOFade(0f, fadeOutGemDuration))
            .Insert(fadeIn1Duration, mySpriteRenderer.transform.DOScale(1.5f, scaleGemDuration).SetEase(scaleEase))
            
            .OnComplete(() => {
                this.onAnimationEnded.SafeInvoke();
            })
            .Play();
    }

    /// <summary>
    /// Changing these shifts the Insert offsets above. An offset turns negative if fadeIn2Duration
    /// exceeds fadeIn1Duration plus half of fadeOut1Duration.
    /// </summary>
    private Ease fadeOutEase = Ease.InQuad;
    private Ease scaleEase = Ease.InCubic;

    private float fadeIn1Duration = 0.20f;
    private float fadeOut1Duration = 0.2f;
    private float shine2Delay = 0.20f;
    private float scale2Duration = 0.45f;
    private float fadeIn2Duration = 0.2f;
    private float fadeOut2Duration = 0.2f;

    private float fadeOutGemDuration = 0.5f;
    private float scaleGemDuration = 0.6f;

    [Header("Vanish animations values")]

    public Vector3 vanishPunch;
    public float vanishDuration;
    public int vanishVibrato;
    public float vanishElasticity;

    public float vanishFadeDuration;
    public Ease vanishFadeEasing;

    public float vanishScaleAmount;
    public float vanishScaleDuration;
    public Ease vanishScaleEasing;

    public override void VanishPiece()
    {
        SetBlastObjectsEnabled(false);

        KillPunchTween();

        mySpriteRenderer.transform.DOPunchRotation(vanishPunch, vanishDuration, vanishVibrato, vanishElasticity);

        mySpriteRenderer.DOFade(0f, vanishFadeDuration).SetEase(vanishFadeEasing);
        mySpriteRenderer.transform.DOScale(vanishScaleAmount, vanishScaleDuration).SetEase(vanishScaleEasing);
    
        // Reports completion when the longest of the three tweens ends; for example, durations of
        // 0.5, 0.3 and 0.4 give 0.5 s. The true argument makes the delay ignore Time.timeScale.
        DOVirtual.DelayedCall(Mathf.Max(vanishDuration, vanishFadeDuration, vanishScaleDuration), () => {
            if (this.onAnimationEnded != null)
            {
                this.onAnimationEnded();
            }
        }, true);
    }

    #endregion

    #region Animation Methods

    /// <summary>
    /// Returns earlier particles to the pool, then tints the pooled pair white whatever the piece
    /// color.
    /// </summary>
    protected override void PlayDestroyAnimationParticles()
    {
        DespawnDestroyAnimationParticles();

        GameObject blastParticles = ObjectPool.instance.GetObjectForType("BlastParticlesv2", true);
        GameObject blastParticlesShard = ObjectPool.instance.GetObjectForType("BlastParticlesShard", true);

        blastParticles.transform.position = pieceData.gridSlot.transform.position;
        blastParticlesShard.transform.position = pieceData.gridSlot.transform.position;

        blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = Color.white;

        blastParticles.GetComponent<ParticleSystemRenderer>().material.color = blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color;

        blastParticles.GetComponent<ParticleSystem>().Play();
        blastParticlesShard.GetComponent<ParticleSystem>().Play();

        _particleSystemsDeployed.Add(blastParticles);
        _particleSystemsDeployed.Add(blastParticlesShard);
    }

    #endregion Animation Methods

    #region Animation Test

    /// <summary>
    /// These editor helpers run from the component's context menu, with a 2 s pause between the
    /// reset and the animation.
    /// </summary>
    [ContextMenu("TestDestroySequence")]
    public void TestDestroySequence()
    {
        SetBlastObjectsEnabled(false);

        mySpriteRenderer.transform.localScale = Vector3.one;
        mySpriteRenderer.color = Color.white;

        DOVirtual.DelayedCall(2f, () => {
            DestroyPieceByBlast();
        }, true);
    }

    [ContextMenu("TestAppear")]
    public void TestAppear()
    {
        SetBlastObjectsEnabled(false);

        mySpriteRenderer.transform.localScale = Vector3.one;
        mySpriteRenderer.color = new Color(1f, 1f, 1f, 0f);

        DOVirtual.DelayedCall(2f, () => {
            AppearAnimation();
        }, true);
    }

    /// <summary>
    /// Bypasses BlinkAnimation's 1 to 3 check and does not hide the outlines.
    /// </summary>
    [ContextMenu("TestBlink1")]
    public void TestBlink1()
    {
        PlayPunchRotationAnimation(1);
    }

    [ContextMenu("TestBlink2")]
    public void TestBlink2()
    {
        PlayPunchRotationAnimation(2);
    }

    [ContextMenu("TestBlink3")]
    public void TestBlink3()
    {
        PlayPunchRotationAnimation(3);
    }

    public void SetBlastObjectsEnabled(bool enabled)
    {
        blastOutline1.gameObject.SetActive(enabled);
        blastOutline2.gameObject.SetActive(enabled);
    }

    #endregion
}
