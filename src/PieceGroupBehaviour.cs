/*
 * Runs one draggable piece group. It builds a piece object for each filled cell of the group's
 * shape, follows first-finger touch and drag while picked, and previews blasts as it moves. On
 * release it either animates its pieces into grid slots or hands itself back to PieceGroupManager
 * to return to its spawner. PieceGroupManager owns the selection and calls Select, Deselect and
 * the spawner callbacks, and _picked only mirrors that state. Scale and lift tweens are kept in
 * fields so the previous animation can be killed or completed before a new one starts, and a
 * successful placement ends with the group destroying itself and reporting to GameplayManager.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using HedgehogTeam.EasyTouch;
using UnityEngine;

public class PieceGroupBehaviour : MonoBehaviour
{
    [Header("Set in editor")]
    public Transform piecesParent;
    public BoxCollider2D boxCollider2D;

    /// <summary>
    /// Local z used for each piece and for the pieces parent while the group rests in its spawner.
    /// </summary>
    public int depthDistanceRegular;
    /// <summary>
    /// Local z of the pieces parent while picked; also the world z the touch point is projected to.
    /// </summary>
    public int depthDistanceSelected = -1;
    public int verticalDistanceSelected = 1;
    
    public PieceGroupData pieceGroupData;
    public bool isJokerPiece;
    /// <summary>
    /// Lift height grows with the shape's row count: 3 rows give 0.5 * 3 + 1.5 = 3 units.
    /// </summary>
    public float fixedVerticalDistanceSelected => 0.5f * pieceGroupData.pieceGroupMaster.piecesStructure.Count + 1.5f;
    
    private List<PieceBehaviour> _piecesBehaviours = new List<PieceBehaviour>();

    public List<PieceBehaviour> piecesBehaviours => _piecesBehaviours;

    private bool _picked;
    /// <summary>
    /// Cleared by SetPickable(false), for example while PieceGroupManager slides the group back
    /// into its spawner.
    /// </summary>
    private bool _pickable = true;
    /// <summary>
    /// Set by the blast preview in MoveTo and read when placing to choose the sound; reset when the
    /// group goes back to its spawner.
    /// </summary>
    private bool _willCauseBlast = false;
    private Tweener _moveTween;
    private Tweener _scaleTween;
    private Tweener _localPositionYTween;
    private Tweener _localPositionZTween;

    public Action<PieceGroupBehaviour> onPiecePutInGrid;
    public Action<PieceGroupBehaviour> onPiecePicked;
    public Action<PieceGroupBehaviour> onPiecePutBackInSpawner;
    public Action<PieceGroupBehaviour> onJokerPieceNotAffordable;

    /// <summary>
    /// Resolved from the provider with the current rotation on every access, so it follows
    /// RotatePieceGroup; null until data is set.
    /// </summary>
    private PieceGroupMaster pieceGroupMaster => pieceGroupData == null ? null : PieceGroupMasterProvider.instance.GetPieceGroupMaster(pieceGroupData.pieceGroupShape, pieceGroupData.rotation);

    /// <summary>
    /// Must run before the group is used, because the pieces, the collider and pieceGroupMaster all
    /// depend on the data.
    /// </summary>
    public void Initialize(PieceGroupData pieceGroupData)
    {
        this.pieceGroupData = pieceGroupData;
        this._pickable = true;

        ArrangePieces();
        AdjustCollider();
    }

    public void DestroyGameObject()
    {
        Destroy(gameObject);
    }

    #region selection

    /// <summary>
    /// Only finger 0 is handled. A group that is already picked ignores a new touch start, so it is
    /// not selected twice.
    /// </summary>
    public void OnTouchStart(Gesture gesture)
    {
        if (gesture.fingerIndex > 0) return;
        if (!IsPickable()) return;
        
        if (_picked)
            return;
        
        // Selecting first records the spawner parent, and returns any other selected group, before
        // TakePieceFromSpawner reparents this one to movementParent.
        PieceGroupManager.instance.SelectPieceGroup(this);
        PieceGroupManager.instance.TakePieceFromSpawner();
        
        // Distance along z from the camera: with the camera at z -10 and depthDistanceSelected -1,
        // the point is projected 9 units away, at world z -1.
        MoveTo(gesture.GetTouchToWorldPoint(depthDistanceSelected - Camera.main.transform.position.z));
    }

    /// <summary>
    /// Touch-up and drag-end can both fire for one release. Whichever calls TryToPutPieces first
    /// deselects the group on either outcome, so the other one stops at the _picked check.
    /// </summary>
    public void OnTouchUp(Gesture gesture)
    {
        if (gesture.fingerIndex > 0) return;
        if (!IsPickable()) return;
        if (!_picked)
            return;
        
        TryToPutPieces();
    }

    public void OnDrag(Gesture gesture)
    {
        if (gesture.fingerIndex > 0) return;
        if (!IsPickable()) return;
        if (!_picked)
            return;
        
        MoveTo(gesture.GetTouchToWorldPoint(depthDistanceSelected - Camera.main.transform.position.z));
    }

    public void OnDragEnd(Gesture gesture)
    {
        Debug.Log("OnDragEnd");
        if (gesture.fingerIndex > 0) return;
        if (!IsPickable()) return;
        
        if (!_picked)
            return;
        
        TryToPutPieces();
    }

    public void Select()
    {
        _picked = true;
    }

    /// <summary>
    /// The lift starts right away, together with the scale tween, not after it.
    /// </summary>
    public void OnTakePieceGroupFromSpawner()
    {
        FixLocalScale(() =>
        {
            MovePiecesParentUpAndFront();
        });
    }

    public void ReturnPieceGroupToSpawner()
    {
        PieceGroupManager.instance.ReturnPieceGroupToSpawner();
    }
    
    public void Deselect()
    {
        _picked = false;
    }

    /// <summary>
    /// Clears the blast flag so a later placement does not use an old preview.
    /// </summary>
    public void OnReturnPieceGroupToSpawner()
    {
        FixLocalScale(MovePiecesParentDownAndBack);
        _willCauseBlast = false;
        onPiecePutBackInSpawner?.Invoke(this);
    }
    #endregion
    
    #region logic
    
    public void TryToPutPieces()
    {
        // Finishes any running scale tween so the group is at full scale before slots are checked.
        if (_scaleTween != null && !_scaleTween.IsComplete())
            _scaleTween.Complete();

        if (CheckIfCanPutPieces())
        {
            // Outside testing mode a joker group is always sent back and counted as a failed move,
            // even when it fits, and onJokerPieceNotAffordable is raised.
            if (!GlobalManager.instance.isTesting && isJokerPiece)
            {
                ReturnPieceGroupToSpawner();
                GameplayManager.instance.OnPlayerMovementFail();
                
                onJokerPieceNotAffordable?.Invoke(this);
             
                return;
            }
            
            // Deselected before the animation so later touch events on this group stop at the
            // _picked checks.
            PieceGroupManager.instance.DeselectPieceGroup();
            MovePiecesToGrid((List<PieceAuxiliarData> pieceAuxiliarDataList) =>
            {
                OnPieceGroupPutInGrid(pieceAuxiliarDataList);
            });
        }
        else
        {
            ReturnPieceGroupToSpawner();
            GameplayManager.instance.OnPlayerMovementFail();
        }
            
    }
    
    public void MoveTo(Vector3 position)
    {
        // Moves shorter than sqrt(0.0005), about 0.022 units, are ignored, which also skips
        // recomputing the blast preview.
        if ((transform.position - position).sqrMagnitude > 0.0005f)
        {
            transform.position = position;
            _willCauseBlast = ShowPossibleBlasts();

        }
    }
    
    public void SetPickable(bool pickable)
    {
        _pickable = pickable;
        RefreshPiecesShader();
    }

    public bool IsPickable()
    {
        // Also requires a place for the shape somewhere in the grid, so a group that cannot fit
        // ignores touches even while _pickable is true.
        return _pickable && CanBePlaced();
    }
    
    public bool CanBePlaced()
    {
        return GameplayManager.instance.CanPlacePiece(pieceGroupData.pieceGroupMaster, false);
    }

    #endregion logic

    #region animations
    
    private void MovePiecesParentUpAndFront(Action onComplete = null)
    {
        // Running lift tweens are killed so an up move and a down move never run at once.
        if (_localPositionYTween != null)
            _localPositionYTween.Kill();
        if (_localPositionZTween != null)
            _localPositionZTween.Kill();

        // Resets the parent to the origin before lifting, so the lift always starts from the
        // resting pose; Picked is applied only when the z tween completes.
        piecesParent.localPosition = Vector3.zero;
        _localPositionYTween = piecesParent.DOLocalMoveY(fixedVerticalDistanceSelected, 0.1f);
        _localPositionZTween = piecesParent.DOLocalMoveZ(depthDistanceSelected, 0.1f).OnComplete(() =>
        {
            SetPiecesState(PieceState.Picked);
            
            onComplete?.Invoke();
        });
    }
    
    private void MovePiecesParentDownAndBack()
    {
        // Unlike the lift, this tweens down from wherever the parent currently is, and InSpawner
        // is applied on completion of the z tween.
        if (_localPositionYTween != null)
            _localPositionYTween.Kill();
        if (_localPositionZTween != null)
            _localPositionZTween.Kill();
        
        _localPositionYTween = piecesParent.DOLocalMoveY(0, 0.1f);
        _localPositionZTween = piecesParent.DOLocalMoveZ(depthDistanceRegular, 0.1f).OnComplete(() =>
        {
            SetPiecesState(PieceState.InSpawner);
        });
    }

    public void RefreshPiecesShader()
    {
        // The material follows CanBePlaced, not _pickable, so a group paused by SetPickable keeps
        // its enabled look.
        Material pieceMaterial = CanBePlaced() ? SpritesManager.instance.pieceEnabledMaterial : SpritesManager.instance.pieceDisabledMaterial;

        foreach (PieceBehaviour pieceBehaviour in piecesBehaviours)
        {
            pieceBehaviour.ChangeAllMaterials(pieceMaterial);
        }
    }

    private void SetPiecesState(PieceState pieceState)
    {
        foreach (PieceBehaviour pieceBehaviour in piecesBehaviours)
        {
            // The state is set before RefreshLayers so each piece's layering matches its new
            // state.
            pieceBehaviour.pieceData.pieceState = pieceState;

            pieceBehaviour.pieceGraphicsController.RefreshLayers();
        }
    }
    #endregion animations
    
    #region logic
    
    [ContextMenu("ArrangePieces")]
    private void ArrangePieces()
    {
        // Clears the old pieces first, because rotation rebuilds the whole set.
        DestroyPieces();

        List<List<bool>> piecesStructure = pieceGroupMaster.piecesStructure;
        for (int i = 0; i < piecesStructure.Count; i++)
        {
            for (int j = 0; j < piecesStructure[i].Count; j++)
            {
                if (piecesStructure[i][j])
                {
                    GameObject piece = PieceCreationManager.instance.InstantiatePiecePrefab(piecesParent);
                    // Centers the shape on the parent: in a 3-wide row, x is -1, 0, 1; with 2
                    // rows, y is 0.5 for row 0 and -0.5 for row 1.
                    piece.transform.localPosition = new Vector3(j - piecesStructure[i].Count / 2f + 0.5f, piecesStructure.Count / 2f - i - 0.5f, depthDistanceRegular);
                    
                    PieceBehaviour pieceBehaviour = piece.GetComponent<PieceBehaviour>();
                    PieceData pieceData = new PieceData(pieceGroupData, pieceBehaviour, null);
                    pieceData.pieceState = PieceState.InSpawner;
                    pieceBehaviour.Initialize(pieceData);
                        
                    _piecesBehaviours.Add(pieceBehaviour);
                }
            }
        }
    }

    private void DestroyPieces()
    {
        // Destroy takes effect at the end of the frame, so childCount stays fixed while the
        // forward loop visits every child.
        _piecesBehaviours.Clear();

        for (int i = 0; i < piecesParent.childCount; i++)
        {
            Destroy(piecesParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Every piece must be in a valid position and land on its own non-null slot; two pieces
    /// mapping to the same slot return false. With no pieces the result is true.
    /// </summary>
    public bool CheckIfCanPutPieces()
    {
        List<GridSlot> gridSlotOccupiedList = new List<GridSlot>();
        foreach (PieceBehaviour pieceBehaviour in _piecesBehaviours)
        {
            if (!pieceBehaviour.CheckIfValidPosition())
                return false;

            GridSlot gridSlot = pieceBehaviour.GetDestinationGridSlot();
            if (gridSlot != null && !gridSlotOccupiedList.Contains(gridSlot))
            {
                gridSlotOccupiedList.Add(gridSlot);
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    public void MovePiecesToGrid(Action<List<PieceAuxiliarData>> onAnimationCompleted)
    {
        // Input is turned off for the whole animation. The valid-place sound is skipped when a
        // blast was previewed.
        GameplayManager.instance.DisablePlayerInput(false);
        if(!_willCauseBlast)
            AudioManager.Instance.PlaySoundFX(AudioClipId.ShapePlaceValid);
        
        // Completes the lift tweens so the pieces leave from their final lifted pose.
        if(_localPositionZTween != null)
            _localPositionZTween.Complete();
        if(_localPositionYTween != null)
            _localPositionYTween.Complete();

        //Animate pieces
        List<PieceAuxiliarData> pieceAuxiliarDataList = new List<PieceAuxiliarData>();

        // Counts down one per piece callback, so the list fills in completion order. Only the last
        // callback removes the group from the manager, destroys it and passes on the list. With no
        // pieces that callback never runs.
        int remainingPiecesToMove = _piecesBehaviours.Count;
        foreach (PieceBehaviour pieceBehaviour in _piecesBehaviours)
        {
            pieceBehaviour.MoveToGrid(pieceBehaviour.GetRaycastedGridSlot(), () =>
            {
                pieceAuxiliarDataList.Add(new PieceAuxiliarData(pieceBehaviour));

                remainingPiecesToMove--;
                if (remainingPiecesToMove <= 0)
                {
                    //All pieces are in place
                    PieceGroupManager.instance.RemovePieceGroupBehaviour(this);
                    
                    DestroyGameObject();
                    onAnimationCompleted?.Invoke(pieceAuxiliarDataList);
                }
            });
        }
    }

    private void OnPieceGroupPutInGrid(List<PieceAuxiliarData> pieceAuxiliarDataList)
    {
        // Listeners hear about the placement before GameplayManager processes the pieces; joker
        // and regular groups report success differently.
        onPiecePutInGrid?.Invoke(this);

        GameplayManager.instance.OnPieceGroupPutInGrid(pieceAuxiliarDataList);

        if (!isJokerPiece)
        {
            GameplayManager.instance.OnPlayerMovementSuccess();
        }
        else
        {
            GameplayManager.instance.OnJokerMovementSuccess();
        }
    }
    
    public void RefreshPiecesLayer()
    {
        foreach (PieceBehaviour pieceBehaviour in piecesBehaviours)
        {
            pieceBehaviour.pieceGraphicsController.RefreshLayers();
        }
    }

    public void RotatePieceGroup(Rotation newRotation)
    {
        // pieceGroupMaster reads the new rotation, so the rebuild uses the rotated shape.
        pieceGroupData.rotation = newRotation;
        
        ArrangePieces();
        AdjustCollider();
        RefreshPiecesShader();
    }

    private void FixLocalScale(Action callback)
    {
        if (_scaleTween != null)
            _scaleTween.Kill();

        // The callback runs at once, not when the 0.25 s scale tween ends.
        _scaleTween = transform.DOScale(1, 0.25f);
        
        callback?.Invoke();
    }
    
    
    private void AdjustCollider()
    {
        // The size is fixed at 5 by 5 whatever the shape.
        boxCollider2D.size = new Vector2(5, 5);
    }
    
    private bool ShowPossibleBlasts()
    {
        List<BlastData> blastDataList = new List<BlastData>();
        List<GridSlot> gridSlotFilter = new List<GridSlot>();
        
        // The preview is computed only while picked and over a valid placement; otherwise both
        // lists stay empty.
        if (CheckIfCanPutPieces() && _picked)
        {
            foreach (PieceBehaviour pieceBehaviour in _piecesBehaviours)
            {
                gridSlotFilter.Add(pieceBehaviour.GetRaycastedGridSlot());
            }

            blastDataList = GameplayManager.instance.GetCurrentBlasts(gridSlotFilter);
        }

        foreach (BlastData blastData in blastDataList)
        {
            // Highlight targets are the group's own slots plus every slot each blast would clear.
            gridSlotFilter.AddRange(blastData.gridSlotsToBlast);
        }

		// Called on every move, even with an empty list.
		GameplayManager.instance.SetPiecesAsBlastTargets(gridSlotFilter, pieceGroupData.pieceColor);
        

        return blastDataList.Count > 0;
    }
    #endregion animations
}
