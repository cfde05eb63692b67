using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// View of one piece: picks the graphics controller that fits the piece type, finds the grid slot
/// under it, flies onto it and plays the blast and vanish animations, which always call back.
/// </summary>
public class PieceBehaviour : MonoBehaviour
{
    [Header("Set in editor")]
    public PieceSpriteController regularGraphicsController;               // On its own child object
    public MultiplierGraphicsController multiplierGraphicsController;     // On its own child object

    [Header("Shake while targeted by a blast")]
    public float shakeDuration = 0.5f;
    public Vector3 shakeStrength = new Vector3(0.06f, 0.06f, 0f);
    public int shakeVibrato = 20;
    public float shakeRandomness = 90f;

    [Header("Move to grid")]
    public float moveToGridDuration = 0.15f;

    public PieceData pieceData;
    public PieceGraphicsController pieceGraphicsController;

    private Tween _shakeTween;
    private Vector3 _shakeInitialLocalPosition;
    private bool _isLeaving;                                            // Set once the blast or vanish animation started

    // Longest time a blast or vanish may take before the callback is forced, so a controller that
    // never reports back cannot stall the turn.
    private const float _MAX_EXIT_ANIMATION_DURATION = 2f;

    public void Initialize(PieceData pieceData)
    {
        this.pieceData = pieceData;
        pieceData.pieceBehaviour = this;

        bool isMultiplier = pieceData.pieceType == PieceType.Multiplier;
        regularGraphicsController.gameObject.SetActive(!isMultiplier);
        multiplierGraphicsController.gameObject.SetActive(isMultiplier);
        pieceGraphicsController = isMultiplier ? (PieceGraphicsController)multiplierGraphicsController : regularGraphicsController;

        pieceGraphicsController.Init(this);
        RefreshGraphics(null);
    }

    /// <summary>
    /// The callback runs when the controller reports its refresh finished; once the piece is
    /// leaving, its exit animation is left alone and the callback runs at once.
    /// </summary>
    public void RefreshGraphics(Action callback)
    {
        if (pieceGraphicsController == null || _isLeaving)
        {
            callback?.Invoke();
            return;
        }

        pieceGraphicsController.onAnimationEnded = callback;
        pieceGraphicsController.RefreshGraphics();
    }

    public void ChangeAllMaterials(Material material)
    {
        if (pieceGraphicsController != null)
        {
            pieceGraphicsController.ChangeAllMaterials(material);
        }
    }

    #region Placement

    /// <summary>
    /// The grid slot whose collider lies under the piece's centre, or null.
    /// </summary>
    public GridSlot GetRaycastedGridSlot()
    {
        Collider2D[] hits = Physics2D.OverlapPointAll(transform.position, LayerMask.GetMask("GridSlot"));
        for (int i = 0; i < hits.Length; i++)
        {
            GridSlot gridSlot = hits[i].GetComponent<GridSlot>();
            if (gridSlot != null)
            {
                return gridSlot;
            }
        }

        return null;
    }

    /// <summary>
    /// The slot under the piece if the piece may be put there, otherwise null.
    /// </summary>
    public GridSlot GetDestinationGridSlot()
    {
        GridSlot gridSlot = GetRaycastedGridSlot();

        return (gridSlot != null && gridSlot.IsAvailableForPlayerPiece()) ? gridSlot : null;
    }

    public bool CheckIfValidPosition()
    {
        return GetDestinationGridSlot() != null;
    }

    /// <summary>
    /// Flies from where it is to the slot and registers there when it lands; onComplete is always
    /// called.
    /// </summary>
    public void MoveToGrid(GridSlot gridSlot, Action onComplete)
    {
        if (gridSlot == null)
        {
            Debug.LogWarning("PieceBehaviour.MoveToGrid: no grid slot under " + name);
            onComplete?.Invoke();
            return;
        }

        transform.SetParent(gridSlot.pieceBehaviourParent, true);
        transform.DOScale(Vector3.one, moveToGridDuration);
        transform.DOLocalMove(Vector3.zero, moveToGridDuration).SetEase(Ease.OutCubic).OnComplete(() =>
        {
            gridSlot.AddPieceData(pieceData);
            pieceData.PlaceOnGridSlot(gridSlot);

            onComplete?.Invoke();
        });
    }

    #endregion Placement

    #region Animations

    public void StartPieceShake()
    {
        if (_shakeTween != null || _isLeaving || pieceGraphicsController == null)
        {
            return;
        }

        // The graphics child shakes, so the piece itself keeps its place on the slot.
        _shakeInitialLocalPosition = pieceGraphicsController.transform.localPosition;
        _shakeTween = pieceGraphicsController.transform.DOShakePosition(shakeDuration, shakeStrength, shakeVibrato, shakeRandomness, false, false).SetLoops(-1);
    }

    public void StopPieceShake()
    {
        if (_shakeTween == null)
        {
            return;
        }

        _shakeTween.Kill();
        _shakeTween = null;
        pieceGraphicsController.transform.localPosition = _shakeInitialLocalPosition;
    }

    public void DestroyPieceByBlast(Action<PieceAuxiliarData> callback)
    {
        // Read now: the piece data is destroyed while the animation plays.
        PieceAuxiliarData pieceAuxiliarData = new PieceAuxiliarData(this);

        PlayExitAnimation(pieceGraphicsController.DestroyPieceByBlast, () =>
        {
            callback?.Invoke(pieceAuxiliarData);
        });
    }

    /// <summary>
    /// Takes the piece off its slot at once, then fades it out.
    /// </summary>
    public void VanishPiece(Action callback)
    {
        pieceData.Remove();

        PlayExitAnimation(pieceGraphicsController.VanishPiece, callback);
    }

    /// <summary>
    /// Runs the controller's exit animation, then the callback, then destroys the piece. The end
    /// handler is hooked before the animation starts, so a controller that reports back at once is
    /// heard too; a timer forces the end if it never reports.
    /// </summary>
    private void PlayExitAnimation(Action playAnimation, Action onFinished)
    {
        StopPieceShake();
        // An appear tween still running would report its end to the handler set below.
        pieceGraphicsController.transform.DOKill();
        _isLeaving = true;

        bool finished = false;
        Action finish = () =>
        {
            if (finished)
            {
                return;
            }
            finished = true;

            pieceGraphicsController.onAnimationEnded = null;
            onFinished?.Invoke();

            if (this != null)
            {
                Destroy(gameObject);
            }
        };

        pieceGraphicsController.onAnimationEnded = finish;
        DOVirtual.DelayedCall(_MAX_EXIT_ANIMATION_DURATION, () => { finish(); }, true);

        playAnimation();
    }

    private void OnDestroy()
    {
        if (_shakeTween != null)
        {
            _shakeTween.Kill();
            _shakeTween = null;
        }
    }

    #endregion Animations
}
