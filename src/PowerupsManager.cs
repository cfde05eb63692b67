/*
 * Scene singleton that runs powerups, currently the Joker. Activation blocks piece picking, opens
 * the Joker popup and marks the active type. It also spawns a raycast checker on the GridSlot
 * layer and waits for a touch on a slot without a solid piece. A valid touch places the joker, and
 * OnJokerPowerupUsed then spends one joker. It re-enables picking, removes the checker, resets the
 * active type and closes the popup.
 */
using TMPro;
using UnityEngine;
using DG.Tweening;
using System;
using System.Collections.Generic;

public class PowerupsManager : MonoBehaviour 
{
    #region Global Instance

    public static PowerupsManager instance;

    #endregion

    #region Manager Methods

    void Awake()
    {
        instance = this;
    }

    #endregion

    #region General

    public Action<PowerupType> onPowerupActivated;

    // Powerup currently in use
    private PowerupType _activePowerupType;
    public PowerupType activePowerupType
    {
        get { return _activePowerupType; }
        // Every assignment fires onPowerupActivated, even when the value is unchanged.
        set {
            _activePowerupType = value;
            onPowerupActivated.SafeInvoke(_activePowerupType);
        }
    }

    #endregion

    #region Joker Logic

    [Header("Joker params")]
    public Transform jokerOriginTransform;
    public AnimationCurve jokerMoveAnimationCurve;
    public Action<bool> onJokerPowerupUsed;

    [ContextMenu("ActivateJokerPowerup")]
    public void ActivateJokerPowerup()
    {
        // Picking stays off until OnJokerPowerupUsed turns it back on.
        PieceGroupManager.instance.SetPickable(false);

        BlastsPopup jokerPowerupPopup = Popups.Show(PopupID.JokerPopup);

        activePowerupType = PowerupType.Joker;

        CreateEasyTouchRaycastChecker("GridSlot");

        Action<List<GameObject>> raycastCheckerCallback = null;
        raycastCheckerCallback = (List<GameObject> objects) =>
        {
            // Only the first hit object is checked. A touch on nothing, or on a slot holding a
            // solid piece, is ignored and the checker keeps listening.
            if (objects.Count > 0)
            {
                GridSlot gridSlot = objects[0].GetComponent<GridSlot>();
                if (gridSlot != null && !gridSlot.HasSolidPiece())
                {
                    // The checker is removed before placement, so further touches can't start a
                    // second placement.
                    DestroyEasyTouchRaycastChecker();

                    GameplayManager.instance.PlaceJokerPieceAt(gridSlot, jokerOriginTransform, () =>
                    {
                        OnJokerPowerupUsed(true);
                    });

                    jokerPowerupPopup.OnEscapeKey();
                }
            }
        };

        _auxRaycasterChecker.onTouched += raycastCheckerCallback;
    }

    public void OnJokerPowerupUsed(bool appliedSuccessfully)
    {
        PieceGroupManager.instance.SetPickable(true);

        // When the joker wasn't applied, or in testing mode, the stored count and the gameplay
        // notice are skipped, but the teardown below still runs.
        if (appliedSuccessfully && !GlobalManager.instance.isTesting)
        {
            AccountManager.instance.AddPowerupAmount(PowerupType.Joker, -1);
            GameplayManager.instance.OnJokerPowerupUsed();
        }

        DestroyEasyTouchRaycastChecker();

        activePowerupType = PowerupType.None;

        Popups.Get(PopupID.JokerPopup).OnEscapeKey();

        if (onJokerPowerupUsed != null)
        {
            onJokerPowerupUsed(appliedSuccessfully);
        }
    }
    #endregion

    #region Raycast Catcher Logic

    private GameObject _auxGameObject;
    private EasyTouchRaycastChecker _auxRaycasterChecker;

    public void CreateEasyTouchRaycastChecker(string layerName)
    {
        // Only one checker exists at a time, since creating one removes the previous one.
        DestroyEasyTouchRaycastChecker();

        _auxGameObject = new GameObject();
        _auxRaycasterChecker = _auxGameObject.AddComponent<EasyTouchRaycastChecker>();
        _auxRaycasterChecker.SetTargetLayer(LayerMask.GetMask(layerName));
    }

    public void DestroyEasyTouchRaycastChecker()
    {
        if (_auxRaycasterChecker != null)
        {
            // Handlers are cleared before destroying so the old callback can't fire again.
            _auxRaycasterChecker.onTouched = null;
            _auxRaycasterChecker.Destroy();
        }
    }

    #endregion
}
