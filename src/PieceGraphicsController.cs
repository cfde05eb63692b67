/*
 * Base piece visuals, where each animation ends by invoking onAnimationEnded. Appear and refresh
 * report completion immediately. The destroy variants spawn pooled particles at the piece's grid
 * slot, tinted by piece color, then shrink the piece. Deployed particles are tracked in a list and
 * returned to the pool once the shrink finishes or before new blast particles are spawned. Helpers
 * change sorting layers, fade or swap the materials of every active child renderer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;

public class PieceGraphicsController : MonoBehaviour
{
    #region General

    public PieceBehaviour pieceBehaviour;
    /// <summary>
    /// Invoked when an animation ends, or at once by the defaults that have nothing to animate.
    /// </summary>
    public Action onAnimationEnded;

    /// <summary>
    /// Pooled particle objects deployed for this piece. They are stopped and pooled, and the list
    /// is emptied, in DespawnDestroyAnimationParticles.
    /// </summary>
    protected List<GameObject> _particleSystemsDeployed = new List<GameObject>();

    public PieceData pieceData
    {
        get { return pieceBehaviour.pieceData; }
    }

    public virtual void Init(PieceBehaviour pieceBehaviour)
    {
        this.pieceBehaviour = pieceBehaviour;
    }

    /// <summary>
    /// Nothing is redrawn here, so completion is reported synchronously within the call.
    /// </summary>
    public virtual void RefreshGraphics()
    {
        if (onAnimationEnded != null)
        {
            onAnimationEnded();
        }
    }

    public virtual void RefreshLayers()
    {

    }

    #endregion General

    #region Animation Logic

    /// <summary>
    /// The default has no appear effect and reports completion at once.
    /// </summary>
    public virtual void AppearAnimation()
    {
        if (onAnimationEnded != null)
        {
            onAnimationEnded();
        }
    }

    /// <summary>
    /// Every destroy variant except the final blast plays the same particle pair and then shrinks
    /// the piece; subclasses override single variants.
    /// </summary>
    public virtual void DestroyPieceByBlast()
    {
        PlayDestroyAnimationParticles();

        DestroyPiece();
    }

    public virtual void DestroyPieceBySideBlast()
    {
        PlayDestroyAnimationParticles();

        DestroyPiece();
    }

    public virtual void DestroyPieceByDrill()
    {
        PlayDestroyAnimationParticles();

        DestroyPiece();
    }

    public virtual void DestroyPieceByUltimateBlast()
    {
        PlayDestroyAnimationParticles();

        DestroyPiece();
    }

    /// <summary>
    /// The final blast spawns its own particle object without despawning earlier ones; DestroyPiece
    /// returns all of them to the pool together.
    /// </summary>
    public virtual void DestroyPieceByFinalBlast()
    {
        PlayFinalBlastAnimationParticles();

        DestroyPiece();
    }

    public virtual void DestroyPieceByJumpingPiece()
    {
        PlayDestroyAnimationParticles();

        DestroyPiece();
    }

    /// <summary>
    /// Passes the callback's current value, so reassigning onAnimationEnded during the fade doesn't
    /// change what runs.
    /// </summary>
    public virtual void VanishPiece()
    {
        FadeAnimation(0f, 0.3f, Ease.InCubic, onAnimationEnded);
    }

    /// <summary>
    /// The piece shrinks to zero over 0.3 s with a back-ease. Particles are stopped and pooled only
    /// when the shrink completes, so they play for those 0.3 s.
    /// </summary>
    public virtual void DestroyPiece()
    {
        transform.DOScale(0f, 0.3f).SetEase(Ease.InBack).OnComplete(() => {
            DespawnDestroyAnimationParticles();

            if (onAnimationEnded != null)
            {
                onAnimationEnded();
            }
        });
    }

    #endregion Animation Logic


    #region Animation Methods

    protected virtual void PlayDestroyAnimationParticles()
    {
        // Clears particles from earlier calls, so the list holds just this new pair afterwards.
        DespawnDestroyAnimationParticles();

        GameObject blastParticles = ObjectPool.instance.GetObjectForType("BlastParticlesv2", true);
        GameObject blastParticlesShard = ObjectPool.instance.GetObjectForType("BlastParticlesShard", true);

        blastParticles.transform.position = pieceData.gridSlot.transform.position;
        blastParticlesShard.transform.position = pieceData.gridSlot.transform.position;

        // A color without a case leaves the pooled material's previous tint. The main burst then
        // copies whatever tint the shard has.
        switch (pieceData.pieceColor)
        {
            case PieceColor.Blue:
                blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = new Color32(81, 95, 220, 150);
                break;
            case PieceColor.CamouflageGreen:
                blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = new Color32(105, 160, 101, 150);
                break;
            case PieceColor.LightBlue:
                blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = new Color32(70, 171, 223, 150);
                break;
            case PieceColor.LightOrange:
                blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = new Color32(225, 130, 64, 150);
                break;
            case PieceColor.Pink:
                blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = new Color32(219, 84, 109, 150);
                break;
            case PieceColor.Purple:
                blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = new Color32(148, 98, 221, 150);
                break;
            case PieceColor.Yellow:
                blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color = new Color32(237, 180, 44, 150);
                break;
        }

        blastParticles.GetComponent<ParticleSystemRenderer>().material.color = blastParticlesShard.GetComponent<ParticleSystemRenderer>().material.color;

        blastParticles.GetComponent<ParticleSystem>().Play();
        blastParticlesShard.GetComponent<ParticleSystem>().Play();

        _particleSystemsDeployed.Add(blastParticles);
        _particleSystemsDeployed.Add(blastParticlesShard);
    }

    protected virtual void PlayFinalBlastAnimationParticles()
    {
        GameObject finalBlastParticles = ObjectPool.instance.GetObjectForType("FinalBlastParticles", false);

        finalBlastParticles.transform.position = pieceData.gridSlot.transform.position;

        // Uses the same per-color tints as the blast particles, and unlisted colors likewise keep
        // the pooled tint.
        switch (pieceData.pieceColor)
        {
            case PieceColor.Blue:
                finalBlastParticles.GetComponent<ParticleSystemRenderer>().material.color = new Color32(81, 95, 220, 150);
                break;
            case PieceColor.CamouflageGreen:
                finalBlastParticles.GetComponent<ParticleSystemRenderer>().material.color = new Color32(105, 160, 101, 150);
                break;
            case PieceColor.LightBlue:
                finalBlastParticles.GetComponent<ParticleSystemRenderer>().material.color = new Color32(70, 171, 223, 150);
                break;
            case PieceColor.LightOrange:
                finalBlastParticles.GetComponent<ParticleSystemRenderer>().material.color = new Color32(225, 130, 64, 150);
                break;
            case PieceColor.Pink:
                finalBlastParticles.GetComponent<ParticleSystemRenderer>().material.color = new Color32(219, 84, 109, 150);
                break;
            case PieceColor.Purple:
                finalBlastParticles.GetComponent<ParticleSystemRenderer>().material.color = new Color32(148, 98, 221, 150);
                break;
            case PieceColor.Yellow:
                finalBlastParticles.GetComponent<ParticleSystemRenderer>().material.color = new Color32(237, 180, 44, 150);
                break;
        }

        finalBlastParticles.GetComponent<ParticleSystem>().Play();

        _particleSystemsDeployed.Add(finalBlastParticles);
    }

    /// <summary>
    /// Stops each tracked system, hands it back to the pool, then clears the list so a repeat call
    /// does nothing.
    /// </summary>
    protected virtual void DespawnDestroyAnimationParticles()
    {
        foreach (GameObject particleSystemToDespawn in _particleSystemsDeployed)
        {
            particleSystemToDespawn.GetComponent<ParticleSystem>().Stop();
            ObjectPool.instance.PoolObject(particleSystemToDespawn);
        }

        _particleSystemsDeployed.Clear();
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive children by default, so their renderers keep their
    /// sorting layer.
    /// </summary>
    public void MoveAllRenderersToOtherLayer(string layer)
    {
        List<Renderer> renderers = GetComponentsInChildren<Renderer>().ToList();
        for (int i = 0; renderers != null && i < renderers.Count; i++)
        {
            renderers[i].sortingLayerName = layer;
        }
    }

    public void MoveAllRenderersToFrontLayer()
    {
        MoveAllRenderersToOtherLayer("FrontLayer");
    }

    /// <summary>
    /// Only renderers whose material has a _Color property are faded; the others stay unchanged.
    /// </summary>
    protected void FadeAnimation(float targetValue, float time, Ease ease, Action onFinished)
    {
        List<Renderer> renderers = GetComponentsInChildren<Renderer>().ToList();
        for (int i = 0; renderers != null && i < renderers.Count; i++)
        {
            if (renderers[i].material.HasProperty("_Color"))
            {
                renderers[i].material.DOFade(targetValue, time).SetEase(ease);
            }
        }

        // The callback is timed separately and ignores Time.timeScale, while the fades follow it,
        // so under a scaled clock they can end at different moments.
        DOVirtual.DelayedCall(time, () => {
            if (onFinished != null)
            {
                onFinished();
            }
        }, true);
    }

    /// <summary>
    /// Gives this object's and its active children's renderers the same material.
    /// </summary>
    public virtual void ChangeAllMaterials(Material material)
    {
        List<Renderer> renderers = GetComponentsInChildren<Renderer>().ToList();
        for (int i = 0; renderers != null && i < renderers.Count; i++)
        {
            renderers[i].material = material;
        }
    }

    #endregion Animation Methods
}
