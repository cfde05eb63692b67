/*
 * Singleton coordinator for the piece groups waiting in spawners. It spawns them, either as
 * weighted random shapes or from a fixed list, keeps the list of groups not yet placed, and owns
 * the single current selection. PieceGroupBehaviour calls SelectPieceGroup then
 * TakePieceFromSpawner on touch, and ReturnPieceGroupToSpawner or DeselectPieceGroup on release.
 * Spawned groups start under the spawner group's initial transforms and slide to the matching
 * final transforms, and callers are told once every slide ends. Groups leave the list when placed
 * or when the whole set is cleared before a respawn.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

public class PieceGroupManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake; the last instance awakened replaces any earlier one.
    /// </summary>
    public static PieceGroupManager instance;

    public GameObject pieceGroupPrefab;
    public Transform movementParent;
    
    public SpawnerGroup spawnerGroup3;

    private PieceGroupBehaviour _selectedPieceGroup;
    /// <summary>
    /// The spawner the selected group was taken from, kept so it can be put back there.
    /// </summary>
    private Transform _selectedPieceGroupSpawnerTransform;
    
    /// <summary>
    /// Kept in spawn order; placing a group removes it, and later groups shift down one index.
    /// </summary>
    private List<PieceGroupBehaviour> _remainingPieceGroupBehaviourList = new List<PieceGroupBehaviour>();

    private void Awake()
    {
        instance = this;
    }
    
    
    #region gameplay
    
    public void SetPickable(bool pickable)
    {
        foreach (PieceGroupBehaviour pieceGroupBehaviour in _remainingPieceGroupBehaviourList)
        {
            pieceGroupBehaviour.SetPickable(pickable);
        }
    }

    public void SetPickableByPosition(List<bool> pickableList)
    {
        // Stops at the shorter of the two lists; extra entries on either side are ignored.
        for (int i = 0; i < _remainingPieceGroupBehaviourList.Count && i < pickableList.Count; i++)
        {
            _remainingPieceGroupBehaviourList[i].SetPickable(pickableList[i]);
        }
    }
    
    public void TakePieceFromSpawner()
    {
        TakeSelectedPieceGroupOutFromSpawner();
    }
    
    public void ReturnPieceGroupToSpawner()
    {
        // Must come before DeselectPieceGroup, which clears the selection and the stored spawner
        // parent that the return relies on.
        PutSelectedPieceGroupInSpawner();
        DeselectPieceGroup();
    }

    public void SelectPieceGroup(PieceGroupBehaviour pieceGroup)
    {
        //deselect current selected piece
        if (_selectedPieceGroup != null)
        {
            // A previous selection is sent back to its spawner before the new one is taken.
            PutSelectedPieceGroupInSpawner();
            DeselectPieceGroup();
        }

        //select new piece
        _selectedPieceGroup = pieceGroup;
        // Recorded while the group is still under its spawner, before
        // TakeSelectedPieceGroupOutFromSpawner reparents it.
        _selectedPieceGroupSpawnerTransform = _selectedPieceGroup.transform.parent;
        _selectedPieceGroup.Select();
    }

    private void TakeSelectedPieceGroupOutFromSpawner()
    {
        if (_selectedPieceGroup != null)
        {
            // Assigning parent keeps the world position, so the group does not jump when it leaves
            // the spawner.
            _selectedPieceGroup.transform.parent = movementParent;
            _selectedPieceGroup.OnTakePieceGroupFromSpawner();
        }
    }
    
    public void DeselectPieceGroup()
    {
        if (_selectedPieceGroup != null)
        {
            _selectedPieceGroup.Deselect();
            _selectedPieceGroupSpawnerTransform = null;
            _selectedPieceGroup = null;
        }
    }

    private void PutSelectedPieceGroupInSpawner()
    {
        if (_selectedPieceGroup != null)
        {
            AudioManager.Instance.PlaySoundFX(AudioClipId.ShapePlaceInvalid);

            PieceGroupBehaviour auxPieceGroupBehaviour = _selectedPieceGroup;
            // Keeps the world pose, then slides to the spawner's origin over 0.5 s. The group
            // cannot be picked until the slide ends.
            auxPieceGroupBehaviour.transform.SetParent(_selectedPieceGroupSpawnerTransform, true);
            auxPieceGroupBehaviour.SetPickable(false);
            auxPieceGroupBehaviour.transform.DOLocalMove(Vector3.zero, 0.5f).OnComplete(() =>
            {
                auxPieceGroupBehaviour.SetPickable(true);
            });
            auxPieceGroupBehaviour.OnReturnPieceGroupToSpawner();
        }
    }

    public void RemovePieceGroupBehaviour(PieceGroupBehaviour pieceGroupBehaviour)
    {
        _remainingPieceGroupBehaviourList.Remove(pieceGroupBehaviour);
    }
    
    #endregion gameplay
    
    #region spawning
    
    public void SpawnPieceGroupBehaviours(int amount, bool forceRespawn, Action<bool> onComplete)
    {
        // Spawns only when no groups remain or a respawn is forced; otherwise onComplete(false) is
        // called at once.
        if (GetRemainingPieceGroupMasterList().Count == 0 || forceRespawn)
        {
            RemoveSpawnedPieceGroups();

            // Index i is used in both spawner transform lists, so the amount has to fit them.
            List<PieceGroupMaster> masterList = GetWeightedPieceGroupMaster(amount);

            int pendingAnimations = 0;

            SpawnerGroup spawnerGroup = spawnerGroup3;

            AudioManager.Instance.PlaySoundFX(AudioClipId.ShapeNewBlocks);

            PieceGroupBehaviour pieceGroupBehaviour;
            // Colour names exclude None and Max. Each pick is removed, so the groups in one spawn
            // get different colours.
            List<string> coloursNamesList = new List<string>(Enum.GetNames(typeof(PieceColor)));
            coloursNamesList.Remove(PieceColor.None.ToString());
            coloursNamesList.Remove(PieceColor.Max.ToString());
            for (int i = 0; i < masterList.Count; i++)
            {
                PieceColor pieceColor = (PieceColor)Enum.Parse(typeof(PieceColor), coloursNamesList.RandomFromList());
                pieceGroupBehaviour = SpawnPieceGroupBehaviourAt(masterList[i], spawnerGroup.spawnerInitialTransformList[i], pieceColor: pieceColor);
                coloursNamesList.Remove(pieceColor.ToString());

                pendingAnimations++;
                MovePieceGroupTo(pieceGroupBehaviour, spawnerGroup.spawnerFinalTransformList[i], 0, () =>
                {
                    pendingAnimations--;
                    // onComplete(true) fires when the last slide finishes.
                    if (pendingAnimations <= 0)
                    {
                        onComplete?.Invoke(true);
                    }
                });
            }
        }
        else
        {
            onComplete(false);
        }
    }
    
    public void SpawnPrefixedPieceGroupBehaviours(List<PieceGroupMaster> pieceGroupMasterList, bool forceRespawn, bool showHideAnimation, Action<bool> onComplete)
    {
        if (GetRemainingPieceGroupMasterList().Count == 0 || forceRespawn)
        {
            // Spawning waits until the old groups are removed, which may be animated. No colour is
            // passed, so each group gets a random colour and colours can repeat.
            Action spawnPieceGroups = () =>
            {
                int pendingAnimations = 0;

                SpawnerGroup spawnerGroup = spawnerGroup3;

                AudioManager.Instance.PlaySoundFX(AudioClipId.ShapeNewBlocks);

                for (int i = 0; i < pieceGroupMasterList.Count; i++)
                {
                    PieceGroupBehaviour pieceGroupBehaviour = SpawnPieceGroupBehaviourAt(pieceGroupMasterList[i], spawnerGroup.spawnerInitialTransformList[i]);

                    pendingAnimations++;
                    MovePieceGroupTo(pieceGroupBehaviour, spawnerGroup.spawnerFinalTransformList[i], 0, () =>
                    {
                        pendingAnimations--;
                        if (pendingAnimations <= 0)
                        {
                            onComplete?.Invoke(true);
                        }
                    });
                }
            };

            RemoveSpawnedPieceGroups(showHideAnimation, spawnPieceGroups);
        }
        else
        {
            onComplete(false);
        }
    }
    
    public PieceGroupBehaviour SpawnPieceGroupBehaviourAt(PieceGroupMaster pieceGroupMaster, Transform parent, bool addToRemainingPieces = true, PieceColor pieceColor = PieceColor.None)
    {
        PieceGroupData pieceGroupData;
        // None means a random colour is drawn. Passing addToRemainingPieces false leaves the group
        // out of the list, so SetPickable and removal skip it.
        if(pieceColor == PieceColor.None)        
            pieceGroupData = new PieceGroupData(pieceGroupMaster);
        else
            pieceGroupData = new PieceGroupData(pieceGroupMaster, pieceColor);
        
        PieceGroupBehaviour pieceGroupBehaviour = Instantiate(pieceGroupPrefab, parent).GetComponent<PieceGroupBehaviour>();
        pieceGroupBehaviour.Initialize(pieceGroupData);
        
        if(addToRemainingPieces)
            _remainingPieceGroupBehaviourList.Add(pieceGroupBehaviour);

        return pieceGroupBehaviour;
    }

    public void MovePieceGroupTo(PieceGroupBehaviour pieceGroupBehaviour, Transform to, float delay, Action onComplete)
    {
        float duration = .4f;
        // Reparents while keeping the world pose, then scales to one and moves to the new parent's
        // origin in 0.4 s; onComplete is tied only to the move tween.
        pieceGroupBehaviour.transform.SetParent(to, true);
        pieceGroupBehaviour.transform.DOScale(Vector3.one, duration).SetDelay(delay);
        pieceGroupBehaviour.transform.DOLocalMove(Vector3.zero, duration).SetEase(Ease.OutCubic).SetDelay(delay).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    public void RemoveSpawnedPieceGroups(bool animated = false, Action callback = null)
    {
        int animations = 0;
        // Destroys all remaining groups and runs the callback once the counter reaches zero.
        Action checkIfAllAnimationsFinished = () =>
        {
            if (animations <= 0)
            {
                for (int i = 0; i < _remainingPieceGroupBehaviourList.Count; i++)
                {
                    Destroy(_remainingPieceGroupBehaviourList[i].gameObject);
                }

                _remainingPieceGroupBehaviourList.Clear();

                callback?.Invoke();
            }
        };

        // When animated, each group shrinks to zero and the last completion does the cleanup.
        if (animated)
        {
            AudioManager.Instance.PlaySoundFX(AudioClipId.PieceGroupDespawnFX);
            
            for (int i = 0; i < _remainingPieceGroupBehaviourList.Count; i++)
            {
                animations++;
                _remainingPieceGroupBehaviourList[i].transform.DOScale(0, 0.4f).SetEase(Ease.InBack).OnComplete(() =>
                {
                    animations--;
                    checkIfAllAnimationsFinished();
                });
            }
        }

        // Covers the non-animated case and an empty list; while animations are pending it does
        // nothing.
        checkIfAllAnimationsFinished();
    }

    public PieceGroupBehaviour SpawnSpecificPieceGroupBehaviourInSpawnerBySize(PieceGroupShape pieceGroupShape, Rotation rotation, int spawnerSize, Action onComplete)
    {
        SpawnerGroup spawnerGroup = spawnerGroup3;
        
        int pendingAnimations = 0;

        PieceGroupBehaviour pieceGroupBehaviour = null;

        // Uses the first slot whose initial and final transforms are both empty and stops after
        // one spawn. If every slot is taken, it returns null and onComplete is never called.
        for (int i = 0; i < spawnerGroup.spawnerInitialTransformList.Count && pieceGroupBehaviour == null; i++)
        {
            if (spawnerGroup.spawnerInitialTransformList[i].childCount == 0 &&
                spawnerGroup.spawnerFinalTransformList[i].childCount == 0)
            {
                pieceGroupBehaviour = SpawnPieceGroupBehaviourAt(PieceGroupMasterProvider.instance.GetPieceGroupMaster(pieceGroupShape, rotation), spawnerGroup.spawnerInitialTransformList[i]);

                pendingAnimations++;
                MovePieceGroupTo(pieceGroupBehaviour, spawnerGroup.spawnerFinalTransformList[i], 0, () =>
                {
                    pendingAnimations--;
                    if (pendingAnimations <= 0)
                    {
                        onComplete?.Invoke();
                    }
                });
            }
        }

        return pieceGroupBehaviour;
    }

    public void SetRegularSpawnersVisibility(bool visible)
    {
        spawnerGroup3.gameObject.SetActive(visible);
    }
    
    #endregion spawning

    #region ia

    public List<PieceGroupMaster> GetRandomPieceGroupMaster(int amount)
    {
        PieceGroupMaster selectedPiece;
        
        List<PieceGroupMaster> selectedPieceGroupMasterList = new List<PieceGroupMaster>();
        List<PieceGroupMaster> pieceGroupMasterList = PieceGroupMasterProvider.instance.GetAllPieceGroupMasters();

        // No shape is picked twice. After a large piece, every large piece is dropped from the
        // pool, so at most one is chosen.
        while (selectedPieceGroupMasterList.Count < amount)
        {
            selectedPiece = pieceGroupMasterList.RandomFromList();
            selectedPieceGroupMasterList.Add(selectedPiece);
            pieceGroupMasterList.RemoveAll(x => x.pieceGroupShape == selectedPiece.pieceGroupShape);
            if (selectedPiece.IsLargePieceGroup())
                pieceGroupMasterList.RemoveAll(x => x.IsLargePieceGroup());
        }

        return selectedPieceGroupMasterList;
    }

    public List<PieceGroupMaster> GetWeightedPieceGroupMaster(int amount)
    {
        List<PieceGroupMaster> selectedPieceGroupMasterList = new List<PieceGroupMaster>();
        // Cloned so removing shapes does not change the provider's weights.
        WeightedList<PieceGroupShape> weightedShapes = PieceGroupMasterProvider.instance.GetWeightedPieceGroupShapes().Clone();

        PieceGroupShape shape;
        PieceGroupMaster piece;
        int largePieceAmount = 1;

        while (selectedPieceGroupMasterList.Count < amount)
        {
            Debug.Log($"weightedShapes: {weightedShapes}");
            shape = weightedShapes.GetRandomElement();
            piece = GetRandomPieceGroupMasterByShape(shape);

            // Only the first large piece drawn is kept; later ones are skipped.
            if (!piece.IsLargePieceGroup() || largePieceAmount > 0)
            {
                selectedPieceGroupMasterList.Add(piece);
                if (piece.IsLargePieceGroup())
                    largePieceAmount--;
            }
            
            Debug.Log($"selectedShape: {shape}");
            // The drawn shape is removed whether or not it was kept, so no shape is drawn twice.
            bool removed = weightedShapes.Remove(shape);
            Debug.Log($"removed: {removed}");
        }


        return selectedPieceGroupMasterList;
    }

    public PieceGroupMaster GetRandomPieceGroupMasterByShape(PieceGroupShape pieceGroupShape)
    {
        List<Rotation> rotationsList = PieceGroupMasterProvider.instance.GetValidRotations(pieceGroupShape);

        // The rotation is picked at random among the shape's valid rotations.
        return PieceGroupMasterProvider.instance.GetPieceGroupMaster(pieceGroupShape, rotationsList.RandomFromList());
    }

    #endregion auxiliar methods

    #region getters

    public bool HasSelectedPieceGroup()
    {
        return _selectedPieceGroup != null;
    }

    public bool IsSelected(PieceGroupBehaviour pieceGroup)
    {
        return pieceGroup != null && _selectedPieceGroup == pieceGroup;
    }

    public List<PieceGroupMaster> GetRemainingPieceGroupMasterList()
    {
        // Built fresh on each call, with each master resolved from its group's current rotation.
        List<PieceGroupMaster> returnList = new List<PieceGroupMaster>();
        
        foreach (PieceGroupBehaviour pieceGroupBehaviour in _remainingPieceGroupBehaviourList)
        {
            returnList.Add(pieceGroupBehaviour.pieceGroupData.pieceGroupMaster);
        }
        
        return returnList;
    }

    public List<PieceGroupBehaviour> GetPieceGroupBehaviourList()
    {
        // Returns the live list, not a copy, so changes to it affect the manager.
        return _remainingPieceGroupBehaviourList;
    }
    
    
    public PieceGroupBehaviour GetPieceGroupBehaviourAtIndex(int index)
    {
        SpawnerGroup spawnerGroup = spawnerGroup3;
        
        // The index is checked against the final list's count. The final transform is searched
        // before the initial one.
        if (spawnerGroup.spawnerFinalTransformList.Count > index)
        {
            if (spawnerGroup.spawnerFinalTransformList[index].GetComponentInChildren<PieceGroupBehaviour>() != null)
                return spawnerGroup.spawnerFinalTransformList[index].GetComponentInChildren<PieceGroupBehaviour>();

            if (spawnerGroup.spawnerInitialTransformList[index].GetComponentInChildren<PieceGroupBehaviour>() != null)
                return spawnerGroup.spawnerInitialTransformList[index].GetComponentInChildren<PieceGroupBehaviour>();
        }

        return null;
    }
    
    #endregion getters
}
