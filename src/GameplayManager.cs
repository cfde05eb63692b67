/*
 * Runs one round of a grid puzzle in which the player places piece groups, and full rows and
 * columns blast. Slots are stored in a dictionary keyed by row/column code. A round loops through
 * phases: spawn groups, wait for input, resolve blasts, check for a win, age and create multiplier
 * pieces, check for a loss, then start the next loop. Blast resolution and multiplier ageing run
 * as coroutines that poll counters, which animation callbacks decrement, before handing off to the
 * next phase. Touch input is switched through EasyTouch, gated by the current phase and an
 * external lock. Initialize prepares the grid and pieces, and LoadLevel resets the round state and
 * starts the phase loop.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using HedgehogTeam.EasyTouch;

public class GameplayManager : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so it points at the most recently awakened manager.
    /// </summary>
    public static GameplayManager instance;
    public GameObject gameplayObjects;                         // Contains all the game objects for the level

    // Grid
    public List<GridSlot> gridSlotBehaviourList;              // Generic slots for all the levels
    /// <summary>
    /// Filled lazily from gridSlotBehaviourList on the first ResetAndClearGrid call, or through
    /// AddGridSlot. GetGridSlot returns null for any code that has no entry.
    /// </summary>
    private Dictionary<int, GridSlot> _gridSlots = new Dictionary<int, GridSlot>();         // Use this dictionary to access each grid_slot with the format <row-column, GridSlotBehaviour>

    public ScoreController scoreController;

    // Delegates
    public System.Action<PieceAuxiliarData> onPiecePlaced;          // When a player puts a piece_group in the grid it triggers this action with [ N pieces spawned ]
    public System.Action<BlastData> onBlast;                        // This action is activated each time a blast happens
    public System.Action onBlastsFinished;                          // This action happens when all the blast animations happen
    public System.Action<PieceAuxiliarData> onPieceBlasted;       // This action is activated each time a individual piece is blasted
    public System.Action<PieceAuxiliarData> onFinalPieceBlasted;
    public System.Action onNewPiecesSpawned;                        // This action happens each time new pieces are spawned
    /// <summary>
    /// Raised by OnJokerPowerupUsed after the joker use counter is incremented.
    /// </summary>
    public System.Action onJokerPiecePut;
    public System.Action onLeave;                                   // Invoked when leaving the puzzle
    public System.Action onLevelWon;                                // Invoked when winning the level
    public System.Action onLoopFinished;                            // Invoked when an iteration of the game is complete
    /// <summary>
    /// Raised by the totalBlastsAmount setter on every assignment, including resets to 0.
    /// </summary>
    public System.Action<int> onTotalBlastsAmountChanged;           // Invoked when the total blast amount is changed
    public System.Action<PowerupType> onPowerupSelected;            // Invoked when a powerup is selected
    public System.Action<int> onJokerAmountChanged;                 // Invoked when the used joker count is changed

    /// <summary>
    /// Read by SafeEnablePlayerInput, which enables input only in WaitingPlayerToMove, and by
    /// OnApplicationPause to decide whether pause and resume may touch input.
    /// </summary>
    private GameplayPhase _currentPhase;                      // Current phase in the level

    /// <summary>
    /// Grows by the number of blasted lines per resolution, not by slot count. Reset to 0 in
    /// SetInitialValues and LoadLevel.
    /// </summary>
    private int _totalBlastsAmount;                           // Counter of the number of blasts performed since the level started
    private List<BlastData> _currentTurnBlastDataList;       // List to save the blasted data for each turn

    private GameTimer _gameTimer;                             // Gameplay timer to control the timeout lose condition
    /// <summary>
    /// Set by GetLoseConditionsFullfilled only when a CannotMove loss coincides with no remaining
    /// seconds. Consumed once in Update, and cleared by LoadLevel and ContinueLostGame.
    /// </summary>
    private bool _isTimeout;


    /// <summary>
    /// Incremented in SpawnNewPieces only when the manager reports that the spawned groups changed.
    /// </summary>
    private int _spawnerChanges;                              // Counter of the times the player has requested to change the pieces spawned
    /// <summary>
    /// Incremented on each OnJokerPowerupUsed call and reset in SetInitialValues.
    /// </summary>
    private int _jokerPowerupUses;
    private int _outOfMovesShown;                             // Counter of the times the player has been shown the out of moves popup
    private int _moreMovesUsed;                               // Counter of the times the player has used more_moves powerup

    // Ads
    private bool _rewardedAdWatched;

    // Powerups
    private bool _isPowerupBeingUsed;                         // Only one powerup activation flow reserved at a time

    /// <summary>
    /// Toggled by OnSettingsOpened and OnSettingsClosed. While it is true, pause and resume do not
    /// change input.
    /// </summary>
    private bool _isSettingsShowed;

    // Input blocking
    private bool _isInputLocked;                            // Locks the input from outside the class

    public GameplayPhase currentPhase {
        get {
            return _currentPhase;
        }
    }

    /// <summary>
    /// Writing through this property is what notifies listeners, so internal code assigns the
    /// property rather than the backing field.
    /// </summary>
    private int totalBlastsAmount {
        get {
            return _totalBlastsAmount;
        }
        set {
            _totalBlastsAmount = value;
            onTotalBlastsAmountChanged.SafeInvoke(totalBlastsAmount);
        }
    }

    /// <summary>
    /// Resolved through Navigation and cast on every access rather than cached.
    /// </summary>
    private GameplayScreen _gameplayScreen {
        get {
            return ((GameplayScreen)Navigation.GetScreen(ScreenID.Gameplay));
        }
    }

    /// <summary>
    /// Read from the player's last tournament on every access, so the value tracks that object
    /// directly.
    /// </summary>
    private float _remainingSeconds {
        get {
            return AccountManager.instance.playerLastTournament.GetRemainingSeconds();
        }
    }

    public bool rewardedAdWatched {
        get {
            return _rewardedAdWatched;
        }
        set {
            _rewardedAdWatched = value;
        }
    }

    #region Game_Flow

    /// <summary>
    /// Slots whose regular pieces are currently marked as blast targets. SetPiecesAsBlastTargets
    /// diffs against this list to unmark slots that dropped out.
    /// </summary>
    private List<GridSlot> _previousRegularPiecesToBlast = new List<GridSlot>();

    private void Awake () {
        instance = this;
    }

    void Update () {
        // Set inside the lose-condition check. Handled here once: the held group goes back to the
        // spawner before the loss flow, the GameLost check stops it repeating, and LoadLevel and
        // ContinueLostGame clear it for the next or continued round.
        if (_isTimeout && _currentPhase != GameplayPhase.GameLost) {
            _isTimeout = false;
            PieceGroupManager.instance.ReturnPieceGroupToSpawner();
            OnLoseConditionFullfilled();
        }
    }

    private void Start () {
        // Paired with the unsubscriptions in OnDestroy, so score changes refresh the gameplay
        // screen label for this manager's lifetime.
        scoreController.onScoreChanged += _gameplayScreen.RefreshScoreLabel;

        PowerupsManager.instance.onPowerupActivated += OnPowerupActivated;
    }

    private void OnDestroy () {
        PowerupsManager.instance.onPowerupActivated -= OnPowerupActivated;

        scoreController.onScoreChanged -= _gameplayScreen.RefreshScoreLabel;
    }

    private void OnApplicationPause (bool pause) {
        // In these phases and flows, pause and resume leave the input state unchanged.
        bool excludedPhase = _currentPhase == GameplayPhase.CheckIfLose ||
                             _currentPhase == GameplayPhase.CheckIfWin ||
                             _currentPhase == GameplayPhase.Initialization ||
                             _isPowerupBeingUsed ||
                             _isSettingsShowed ||
                             _currentPhase == GameplayPhase.GameWon ||
                             _currentPhase == GameplayPhase.GameLost;
        if (!excludedPhase) {
            if (pause) {
                // No lock is set here. On resume, SafeEnablePlayerInput therefore re-enables input
                // only if the phase is WaitingPlayerToMove and no external lock is active.
                DisablePlayerInput(false);
            }
            else {
                SafeEnablePlayerInput();
            }
        }
    }

    /* Call this coroutine to initialize the level and have all the variables reseted before playing*/
    public virtual void Initialize () {
        // The phase is set first so that OnApplicationPause ignores pauses while the grid is being
        // rebuilt.
        _currentPhase = GameplayPhase.Initialization;

        MoveToGameplayScreen();
        PrepareInitialSetup();
        SetInitialValues();
    }

    /* Resets all the tiles */
    protected virtual void PrepareInitialSetup () {
        // Makes the level's scene objects visible before the slots and spawners are reset.
        gameplayObjects.SetActive(true);

        // Reset slots
        ResetAndClearGrid();
        // Clears any powerup left active from a previous round and re-enables the joker button.
        PowerupsManager.instance.activePowerupType = PowerupType.None;
        _gameplayScreen.SetInteractableJokerButton(true);

        // Reset spawners
        PieceGroupManager.instance.RemoveSpawnedPieceGroups();
        PieceGroupManager.instance.SetRegularSpawnersVisibility(true);

        // gridType is 1-based, so gridType 1 reads levels[0]. A gridType of 0 or one above the
        // list size indexes out of range.
        SpawnLevelPieces(LevelManager.Instance.levels[(AccountManager.instance.playerLastTournament.gridType - 1)]);
    }

    private void SpawnLevelPieces (List<GridRegularPieceBasicInfo> pieces) {
        GridSlot gridSlot;
        foreach (GridRegularPieceBasicInfo piece in pieces) {
            // Each level entry places one regular piece of its colour at the entry's row and
            // column.
            gridSlot = GetGridSlot(piece.gridRow, piece.gridColumn);
            CreateRegularPieceAtGridSlot(piece.color, gridSlot);
        }
    }

    /* Sets the level values to start playing. Must be overriden as each game mode has different initialization values */
    protected virtual void SetInitialValues() {
        // Powerups
        _spawnerChanges = 0;
        _jokerPowerupUses = 0;
        _outOfMovesShown = 0;
        _moreMovesUsed = 0;
        // Assigning the property also raises onTotalBlastsAmountChanged with 0.
        totalBlastsAmount = 0;
    }

    /* Initializes the current loaded level */
    public virtual void LoadLevel () {
        // Resets the score, blast count, timeout flag, ad flag and both flow flags before the
        // phase loop starts, so a replay does not inherit state from the previous round.
        _currentPhase = GameplayPhase.LoadLevel;

        scoreController.Init();
        totalBlastsAmount = 0;
        _isTimeout = false;

        rewardedAdWatched = false;
        _isPowerupBeingUsed = _isSettingsShowed = false;

        StartLoadedLevel();
    }

    /// <summary>
    /// Virtual hook. The base version goes straight into StartGame.
    /// </summary>
    public virtual void StartLoadedLevel () {
        StartGame();
    }

    /* Transforms all the grid tiles to GridSlot, and clears all pieces */
    [ContextMenu("ResetAndClearGrid")]
    public void ResetAndClearGrid () {
        // If it's the first time
        if (_gridSlots.Values.Count == 0) {
            foreach (GridSlot gridSlot in gridSlotBehaviourList) {
                AddGridSlot(gridSlot);
            }
        }
        foreach (GridSlot gridSlot in _gridSlots.Values) {
            gridSlot.ClearAll();
        }
    }

    /// <summary>
    /// Replaces an existing entry with the same index code instead of calling Add, which would
    /// throw on a duplicate key.
    /// </summary>
    public void AddGridSlot (GridSlot gridSlot) {
        if (GetGridSlot(gridSlot.row, gridSlot.column) != null) {
            _gridSlots[GridSlot.GetIndexCode(gridSlot)] = gridSlot;
        }
        else {
            _gridSlots.Add(GridSlot.GetIndexCode(gridSlot), gridSlot);
        }
    }

    /* Returns the Slot at the given [row-column] */
    public GridSlot GetGridSlot (int row, int column) {
        // The ContainsKey guard turns a missing cell, for example a row or column outside the
        // grid, into a null result instead of a KeyNotFoundException.
        return !_gridSlots.ContainsKey(GridSlot.GetIndexCode(row, column)) ?
            null :
            _gridSlots[GridSlot.GetIndexCode(row, column)];
    }

    public int GetGridRowsAmount () {
        // Assumes a square grid: 64 slots give sqrt(64) = 8. The cast truncates, so 50 slots give
        // 7. Columns use the same formula.
        return (int)System.Math.Sqrt(_gridSlots.Keys.Count);
    }

    public int GetGridColumnsAmount () {
        return (int)System.Math.Sqrt(_gridSlots.Keys.Count);
    }


    /* Returns a list containing all the slots free for the player to use */
    private List<GridSlot> GetGridSlotAvailableForPlayerList () {
        // Keeps only the slots whose IsAvailableForPlayerPiece check passes, in dictionary
        // enumeration order.
        List<GridSlot> availableList = new List<GridSlot>();
        foreach (GridSlot gridSlot in _gridSlots.Values) {
            if (gridSlot.IsAvailableForPlayerPiece()) {
                availableList.Add(gridSlot);
            }
        }
        return availableList;
    }

    /* Returns a list containing all the slots free and do not make a blast to the player to use */
    private List<GridSlot> GetGridSlotAvailableNoBlastList () {
        // Starts from the player-available slots, then drops any slot that alone would complete
        // its row or column.
        List<GridSlot> availableList = GetGridSlotAvailableForPlayerList();

        List<GridSlot> noBlastsAvailableList = new List<GridSlot>();
        foreach (GridSlot gridSlot in availableList) {
            if (!WouldCauseABlast(gridSlot)) {
                noBlastsAvailableList.Add(gridSlot);
            }
        }
        return noBlastsAvailableList;
    }

    // Creates a new piece and returns it
    public PieceData CreateRegularPieceAtGridSlot (PieceColor pieceColor, GridSlot gridSlot) {
        // The data object is created first. The prefab is then instantiated under the slot's piece
        // parent, and the data and behaviour are linked both ways through Initialize.
        PieceData pieceData = PieceData.CreateRegularPieceData(pieceColor, gridSlot);

        GameObject token = PieceCreationManager.instance.InstantiatePiecePrefab(gridSlot.pieceBehaviourParent);
        PieceBehaviour pieceBehaviour = token.GetComponent<PieceBehaviour>();
        pieceData.pieceBehaviour = pieceBehaviour;
        pieceBehaviour.Initialize(pieceData);

        return pieceData;
    }

    public MultiplierPieceData CreateMultiplierPieceDataAtGridSlot (int multiplier, int remainingTurns, GridSlot gridSlot) {
        MultiplierPieceData pieceData = new MultiplierPieceData(multiplier, remainingTurns, gridSlot);

        GameObject token = PieceCreationManager.instance.InstantiatePiecePrefab(gridSlot.pieceBehaviourParent);
        PieceBehaviour pieceBehaviour = token.GetComponent<PieceBehaviour>();
        pieceData.pieceBehaviour = pieceBehaviour;
        pieceBehaviour.Initialize(pieceData);

        // Only multiplier pieces play an appear animation here, and only when the behaviour has a
        // graphics controller.
        if (pieceBehaviour.pieceGraphicsController != null) {
            pieceBehaviour.pieceGraphicsController.AppearAnimation();
        }

        return pieceData;
    }

    public void OnPieceDataDestroyed (PieceData pieceData) {

    }



    /* Returns a list with all the blasts found in the grid */
    public List<BlastData> GetCurrentBlasts (List<GridSlot> playerGridSlots = null) {
        // For each index i, column i is checked and then row i. A line blasts when every slot is
        // blastable or listed in playerGridSlots. Listed slots count as filled but are not added
        // to the blast. Example: with (3,2) listed and the other seven slots of row 3 filled, row
        // 3 yields a seven-slot horizontal blast. The multiplier is the highest slot multiplier,
        // at least 1. A slot in both a full row and a full column appears in two BlastData
        // entries.
        List<BlastData> blastDataList = new List<BlastData>();

        // A null argument becomes an empty list, so Contains can be called without a null check.
        playerGridSlots = (playerGridSlots != null) ? playerGridSlots : new List<GridSlot>();

        GridSlot gridSlotAux;

        for (int i = 0; i < Constants.GRID_SIZE; i++) {
            List<GridSlot> currentColumnGridSlotsToBlastList = new List<GridSlot>();
            bool canColumnBlast = true;

            int columnMaxMultiplier = 1;
            for (int row = 0; row < Constants.GRID_SIZE; row++) {
                gridSlotAux = GetGridSlot(row, i);

                if (gridSlotAux.IsBlastable()) {
                    currentColumnGridSlotsToBlastList.Add(gridSlotAux);
                    columnMaxMultiplier = System.Math.Max(gridSlotAux.GetMultiplier(), columnMaxMultiplier);
                }
                else if (!playerGridSlots.Contains(gridSlotAux)) {
                    canColumnBlast = false;
                }
            }

            if (canColumnBlast) {
                blastDataList.Add(new BlastData(currentColumnGridSlotsToBlastList, BlastOrientation.Vertical, i, columnMaxMultiplier));
            }

            List<GridSlot> currentRowGridSlotsToBlastList = new List<GridSlot>();
            bool canRowBlast = true;

            int rowMaxMultiplier = 1;
            for (int column = 0; column < Constants.GRID_SIZE; column++) {
                gridSlotAux = GetGridSlot(i, column);

                if (gridSlotAux.IsBlastable()) {
                    currentRowGridSlotsToBlastList.Add(gridSlotAux);
                    rowMaxMultiplier = System.Math.Max(gridSlotAux.GetMultiplier(), rowMaxMultiplier);
                }
                else if (!playerGridSlots.Contains(gridSlotAux)) {
                    canRowBlast = false;
                }
            }

            if (canRowBlast) {
                blastDataList.Add(new BlastData(currentRowGridSlotsToBlastList, BlastOrientation.Horizontal, i, rowMaxMultiplier));
            }
        }
        return blastDataList;
    }

    /* Fetches all the blasts, saves it in a list and triggers the callback passing the list as parameter */
    private void ProcessBlasts (System.Action<List<BlastData>> onBlastsProcessed) {
        // Started by method name, so Unity can also stop it by that name with StopCoroutine.
        StartCoroutine("_ProcessBlasts", onBlastsProcessed);
    }

    /* Coroutine that fetches all the blasts, saves it in a list and triggers the callback passing the list as parameter */
    private IEnumerator _ProcessBlasts (System.Action<List<BlastData>> onBlastsProcessed) {
        // Input stays off for the rest of the chain. It comes back on when the flow reaches
        // Phase_WaitPlayerToMove or OnApplicationPause resumes in that phase.
        DisablePlayerInput();

        // Called without player slots, so only lines that are really full count.
        List<BlastData> blastList = GetCurrentBlasts();
        List<GridSlot> horizontalBlastGridSlots = new List<GridSlot>();
        List<GridSlot> verticalBlastsGridSlots = new List<GridSlot>();

        // Maps each destroyed piece to its animation delay, in seconds.
        Dictionary<PieceData, float> delayedAnimationPieces = new Dictionary<PieceData, float>();

        // Slot lists per orientation, used below to work out each piece's ripple delay.
        foreach (BlastData blastData in blastList) {
            if (blastData.blastOrientation == BlastOrientation.Horizontal) {
                horizontalBlastGridSlots.AddRange(blastData.gridSlotsToBlast);
            }
            else {
                verticalBlastsGridSlots.AddRange(blastData.gridSlotsToBlast);
            }
        }

        List<GridSlot> blastedGridSlots = new List<GridSlot>();
        // onBlast fires once per line before any damage is applied, so listeners see every line,
        // including those sharing a slot.
        foreach (BlastData blastData in blastList) {
            // Check if a gridSlot is gonna be blasted in two different directions
            // In that case, dont let it blast twice
            foreach (GridSlot gridSlot in blastData.gridSlotsToBlast) {
                if (!blastedGridSlots.Contains(gridSlot)) {
                    blastedGridSlots.Add(gridSlot);
                }
            }
            onBlast.SafeInvoke(blastData);
        }

        if (blastList.Count > 0) {
            // One base blast sound per resolution. ComboBlast adds a second sound scaled by line
            // count when more than one line blasts.
            AudioManager.Instance.PlayBlastSound(1);
        }

        List<PieceData> destroyedBlastedPieces = new List<PieceData>();
        foreach (GridSlot gridSlot in blastedGridSlots) {
            // ReceiveBlastDamage returns the pieces it destroyed. The Contains check keeps each
            // piece once, because the dictionary below would throw on a repeated key.
            foreach (PieceData pieceData in gridSlot.ReceiveBlastDamage()) {
                if (!destroyedBlastedPieces.Contains(pieceData)) {
                    destroyedBlastedPieces.Add(pieceData);
                }
            }
        }

        // A crossing row and column add 2 here even though they share a slot.
        totalBlastsAmount += blastList.Count;
        int remainingAnimations = 0;
        float blastPieceDelay = 0.03f;
        // With 8 rows, midPoint = 3.5. A horizontal blast gives column 0 a delay of (3.5 - 0.5) *
        // 0.03 = 0.09 s and columns 3 and 4 a delay of 0, so pieces vanish outward from the
        // centre. A piece in both a row and a column takes the smaller delay.
        float midPoint = ((float)GetGridRowsAmount() / 2) - 0.5f;
        foreach (PieceData pieceData in destroyedBlastedPieces) {
            float delay = 999;
            if (horizontalBlastGridSlots.Contains(pieceData.gridSlot)) {
                delay = (System.Math.Abs(midPoint - pieceData.gridSlot.column) - 0.5f) * blastPieceDelay;
            }
            if (verticalBlastsGridSlots.Contains(pieceData.gridSlot)) {
                delay = System.Math.Min(delay, (System.Math.Abs(midPoint - pieceData.gridSlot.row) - 0.5f) * blastPieceDelay);
            }
            delayedAnimationPieces.Add(pieceData, delay);
        }

        foreach (PieceData pieceData in delayedAnimationPieces.Keys) {
            // Counted up per piece and counted down in that piece's destroy-animation callback.
            // The wait loop below polls this counter.
            remainingAnimations++;
            // A per-iteration copy for the closure, so each delayed call acts on its own piece.
            PieceData auxPieceData = pieceData;
            onPieceBlasted.SafeInvoke(new PieceAuxiliarData(auxPieceData.pieceBehaviour));
            // The final true makes the delay ignore Time.timeScale.
            DOVirtual.DelayedCall(delayedAnimationPieces[pieceData], () => {
                auxPieceData.pieceBehaviour.DestroyPieceByBlast((pieceAuxiliarData) => {
                    remainingAnimations--;
                });
            }, true);
            // The data is destroyed now, while the behaviour, captured by the closure, plays its
            // blast animation after the delay.
            auxPieceData.Destroy();
        }
        // Score and combo sound run only after every animation has been scheduled, not after the
        // animations finish.
        scoreController.ExecuteBlastScore();
        CheckCombosToApply(blastList);

        // Await the blast animations
        WaitForSeconds wait = new WaitForSeconds(0.03f);
        // Polls every 0.03 s until each scheduled destroy animation has reported back.
        while (remainingAnimations > 0) {
            yield return wait;
        }

        // Raised only when at least one piece was actually destroyed, so an empty resolution stays
        // silent.
        if (destroyedBlastedPieces.Count > 0 && onBlastsFinished != null ){
            onBlastsFinished();
        }

        // Wait here just some time to look better and awaits the different animations
        while (remainingAnimations > 0) {
            yield return wait;
        }

        // Always receives the full blast list, which may be empty. The multiplier phase uses its
        // Count.
        onBlastsProcessed(blastList);
    }

    private void CheckCombosToApply (List<BlastData> blasts) {
        // Normal combos
        ComboBlast(blasts);
    }

    private void ComboBlast (List<BlastData> blasts) {
        // A single line gets no combo sound, and two or more lines play a blast sound scaled by
        // the line count.
        if (blasts.Count > 1) {
            AudioManager.Instance.PlayBlastSound(blasts.Count);
        }
    }

    /* Starts the flow */
    public void StartGame () {
        // Input is disabled before the first spawn so nothing can be dragged while groups are
        // being created.
        DisablePlayerInput();
        Phase_CheckSpawnPieces();
    }

    private void Phase_CheckSpawnPieces () {
        _currentPhase = GameplayPhase.CheckSpawnPieces;
        // No forced change and no animation. On success the flow waits for the player, and
        // otherwise SpawnNewPieces starts the loss flow.
        SpawnNewPieces(false, false, Phase_WaitPlayerToMove);
    }

    private void Phase_CheckIfWin (System.Action callback) {
        _currentPhase = GameplayPhase.CheckIfWin;
        // Because IsWinConditionFullfilled returns false, this always continues to callback.
        // WinLevel is the shown route to GameWon.
        if (IsWinConditionFullfilled()) {
            OnWinConditionFullfilled();
        }
        else {
            callback();
        }
    }

    private void Phase_CheckIfLose (System.Action callback) {
        _currentPhase = GameplayPhase.CheckIfLose;
        // Spawner shaders are refreshed before the check so the groups reflect the new grid.
        RefreshSpawnerPiecesMaterial();
        if (IsLoseConditionFullfilled()) {
            OnLoseConditionFullfilled();
        }
        else {
            callback();
        }
    }

    private void Phase_WaitPlayerToMove () {
        _currentPhase = GameplayPhase.WaitingPlayerToMove;
        // The phase is set just above, so input comes on unless an external lock is active.
        SafeEnablePlayerInput();
    }

    /* Called when a player moves a piece group to the grid successfully */
    public void OnPlayerMovementSuccess () {
        DisablePlayerInput();
        Phase_ResolvingPlayerBlasts();
    }

    public void OnJokerMovementSuccess () {
        // Same chain as Phase_ResolvingPlayerBlasts but without the spawner shader refresh. It is
        // entered from the joker landing animation.
        _currentPhase = GameplayPhase.ResolvingPlayerBlasts;

        DisablePlayerInput();
        // Order: blasts, win check, multipliers, lose check, end of loop. Each step runs only from
        // the previous step's callback.
        ProcessBlasts((blasts) => {
            Phase_CheckIfWin(() => {
                Phase_CheckMultipliers(blasts, () => {
                    Phase_CheckIfLose(Phase_LastLoopPhase);
                });
            });
        });
    }

    /* Called when a player tries to move a piece group to the grid and it fails */
    public void OnPlayerMovementFail () {
        // The phase is not changed, so input comes back only while the flow is still in
        // WaitingPlayerToMove.
        SafeEnablePlayerInput();
    }

    private void Phase_ResolvingPlayerBlasts () {
        _currentPhase = GameplayPhase.ResolvingPlayerBlasts;
        RefreshSpawnerPiecesMaterial();

        ProcessBlasts((blasts) => {
            Phase_CheckIfWin(() => {
                Phase_CheckMultipliers(blasts, () => {
                    Phase_CheckIfLose(Phase_LastLoopPhase);
                });
            });
        });
    }

    private void Phase_CheckMultipliers (List<BlastData> blasts, System.Action callback) {
        // Existing multipliers are aged before new ones are created, so a multiplier born this
        // turn is not decremented in the same turn.
        ReduceCurrentMultipliersRemainingTurns(() => {
            CreateNewMultipliers(blasts);
            callback.SafeInvoke();
        });
    }


    // Last loop phase
    private void Phase_LastLoopPhase () {
        _currentPhase = GameplayPhase.LastLoopPhase;
        // Listeners hear about the finished loop before the next spawn starts the following
        // iteration.
        if (onLoopFinished != null) {
            onLoopFinished();
        }
        Phase_CheckSpawnPieces();
    }

    // Game won
    public void OnWinConditionFullfilled () {
        // GameWon also stops OnApplicationPause from re-enabling input.
        _currentPhase = GameplayPhase.GameWon;
        DisablePlayerInput();
        
        Debug.Log("OnWinConditionFullfilled - What to do now?");
    }

    // Game lost
    public void OnLoseConditionFullfilled () {
        Debug.Log("OnLoseConditionFullfilled!");
        // GameLost is set first, so the timeout check in Update cannot fire a second loss while
        // this flow runs.
        _currentPhase = GameplayPhase.GameLost;
        _gameplayScreen.SetInteractableJokerButton(false);

        // GetLoseConditionsFullfilled may set _isTimeout again here. Update ignores it while the
        // phase is GameLost, and ContinueLostGame clears it.
        LoseLevelInfo loseLevelInfo = new LoseLevelInfo(GetLoseConditionsFullfilled());
        DisablePlayerInput();

        // After the greying animation, the popup receives the score and opens 0.5 s later. The
        // score report runs at the same time, with no success handler and an error popup on
        // failure.
        PlayNoPossibleMovesAnimation(() => {
            LoseGamePopup loseLevelPopup = (LoseGamePopup)GuiPopupManager.Instance.GetPopup(PopupID.LoseGamePopup);
			loseLevelPopup.SetGUI( scoreController.score );
            DOVirtual.DelayedCall(0.5f, delegate {
                Popups.MoveToPopUp(PopupID.LoseGamePopup);
            });


            // Report the score
            TournamentsAPICalls.ReportScore(
                AccountManager.instance.playerAccount.lastTournamentPlayedId, 
                scoreController.score,
                null,
                (FailResponseData fail) => { 
                    ErrorPopup errorPopup = (ErrorPopup) Popups.Show(PopupID.ErrorPopup);
                    errorPopup.SetMessage("Something went wrong uploading your score. Is your connection active?");
                });
        });
    }

    public void OnLeavePuzzle () {
        // Input is disabled before listeners run, so nothing can be played during the leave flow.
        DisablePlayerInput();
        if (onLeave != null) {
            onLeave();
        }
    }

    // UI Buttons

    // In game button to continue after losing
    public void ContinueLostGame () {
        // Restores the enabled material on every regular piece, undoes the loss state, and
        // re-enters the loop through Phase_LastLoopPhase. If new groups still cannot be placed,
        // SpawnNewPieces triggers another loss.
        ResetPlacedPiecesToPossibleMoves();
        _gameplayScreen.SetInteractableJokerButton(true);
        _isTimeout = false;

        Phase_LastLoopPhase();
    }

    #endregion



    #region Timer

    /// <summary>
    /// Public accessor for the tournament time left, read fresh on each call.
    /// </summary>
    public float GetRemainingSeconds () {
        return _remainingSeconds;
    }

    #endregion

    #region Phases logic

    private void ReduceCurrentMultipliersRemainingTurns (System.Action callback) {
        StartCoroutine(_ReduceCurrentMultipliersRemainingTurns(callback));
    }

    private IEnumerator _ReduceCurrentMultipliersRemainingTurns (System.Action callback) {
        // Every multiplier loses one turn. Survivors blink, and expired ones vanish with a counted
        // animation that the loop below waits for.
        List<MultiplierPieceData> multiplierPieceDataList = GetExistingMultiplierPieceDataList();
        int remainingAnimations = 0;
        foreach (MultiplierPieceData multiplierPieceData in multiplierPieceDataList) {
            multiplierPieceData.DecreaseRemainingTurns();
            if (multiplierPieceData.remainingTurns > 0) {
                ((MultiplierGraphicsController)multiplierPieceData.pieceBehaviour.pieceGraphicsController).BlinkAnimation();
            }
            else {
                remainingAnimations++;
                System.Action onDisappeared = delegate() { remainingAnimations--; };
                multiplierPieceData.pieceBehaviour.VanishPiece(onDisappeared);
            }
        }

        // Await
        while (remainingAnimations > 0) {
            // Polls every 0.1 s until each vanish callback has run. A new WaitForSeconds is
            // allocated on each pass.
            yield return new WaitForSeconds(0.1f);
        }

        callback.SafeInvoke();
    }

    private void CreateNewMultipliers (List<BlastData> blasts) {
        // The multiplier depends on the number of lines blasted this turn. Three lines give 3, and
        // a single line gives 0, so no multiplier is created.
        int multiplier = GetMultiplierToCreate(blasts.Count);
        if (multiplier > 1) {
            List<GridSlot> possibleSpots = new List<GridSlot>();
            foreach (BlastData blastData in blasts) {
                foreach (GridSlot gridSlot in blastData.gridSlotsToBlast) {
                    // Empty and do not cause a future blast
                    if (!gridSlot.HasSolidPiece() && !WouldCauseABlast(gridSlot)) {
                        possibleSpots.Add(gridSlot);
                    }
                }
            }
            if (possibleSpots.Count > 0) {
                GridSlot gridSlot = RandomGenerator.RandomFromList(possibleSpots);
                // The new multiplier starts with 15 remaining turns.
                CreateMultiplierPieceDataAtGridSlot(multiplier, 15, gridSlot);
            }
        }
	}

    /* Enables the input for the player */
    public void SafeEnablePlayerInput(bool unsetLock = false) {
        // Input is enabled only in WaitingPlayerToMove with no external lock. Otherwise this call
        // actively disables input, for example if it is called during ResolvingPlayerBlasts.
        if (unsetLock) {
            _isInputLocked = false;
        }
        EasyTouch.SetEnabled(_currentPhase == GameplayPhase.WaitingPlayerToMove && !_isInputLocked);
    }

    /* Disables the input for the player, has to be explicitly enabled with EnableInput() */
    public void DisablePlayerInput(bool setLock = false) {
        // With setLock true, input stays off until SafeEnablePlayerInput(true) clears the lock.
        if (setLock) {
            _isInputLocked = true;
        }
        EasyTouch.SetEnabled(false);
    }

    #endregion

    #region Lose_conditions

    private bool IsRemainingPieceGroupsAvailable () {
        // True while the spawner still holds at least one unplaced group.
        return PieceGroupManager.instance.GetRemainingPieceGroupMasterList().Count > 0;
    }

    private bool CanPlaceSomePiece (List<PieceGroupMaster> pieceGroupMasterList, bool checkAllRotations = false) {
        // Returns at the first group that fits anywhere, and returns false for an empty list.
        for (var i = 0; i < pieceGroupMasterList.Count; i++) {
            if (CanPlacePiece(pieceGroupMasterList[i], checkAllRotations)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tries every anchor where the shape's bounding box fits: height is the number of structure
    /// rows, and width is the length of the first row. Structure row i maps to grid row row +
    /// (height - i - 1). A three-row shape anchored at row 2 puts i=0 on row 4 and i=2 on row 2.
    /// Cells where IsPiece is false are ignored.
    /// </summary>
    public bool CanPlacePiece (PieceGroupMaster pieceGroupMaster, bool checkAllRotations = false) {
        bool couldPlace = false;
        // With checkAllRotations, every master with the same shape is tried, and otherwise only
        // the given one.
        List<PieceGroupMaster> pieceGroupMasterListToCheck = checkAllRotations ?
            PieceGroupMasterProvider.instance.GetAllPieceGroupMastersByShape(pieceGroupMaster.pieceGroupShape) :
            new List<PieceGroupMaster>() { pieceGroupMaster };

        while (pieceGroupMasterListToCheck.Count > 0 && !couldPlace) {
            PieceGroupMaster auxPieceGroup = pieceGroupMasterListToCheck[0];
            for (int row = 0; !couldPlace && row < (Constants.GRID_SIZE - auxPieceGroup.piecesStructure.Count + 1); row++) {
                for (int column = 0; !couldPlace && column < (Constants.GRID_SIZE - auxPieceGroup.piecesStructure[0].Count + 1); column++) {
                    // Reset for each anchor. The loops exit with it true only when some anchor
                    // fully fits, so its final value is the answer.
                    couldPlace = true;
                    for (int i = 0; couldPlace && i < auxPieceGroup.piecesStructure.Count; i++) {
                        for (int j = 0; couldPlace && j < auxPieceGroup.piecesStructure[i].Count; j++) {
                            couldPlace &= !auxPieceGroup.IsPiece(i, j) || GetGridSlot(row + (auxPieceGroup.piecesStructure.Count - i - 1), column + j).IsAvailableForPlayerPiece();
                        }
                    }
                }
            }
            // Drops the variant just tried, so the loop ends once a variant fits or none remain.
            pieceGroupMasterListToCheck.RemoveAt(0);
        }
        return couldPlace;
    }

    private bool IsWinConditionFullfilled () {
        return false;
    }

    private List<LoseCondition> GetLoseConditionsFullfilled () {
        List<LoseCondition> loseConditions = new List<LoseCondition>();
        
        List<PieceGroupMaster> remainingPieceGroupMasters = PieceGroupManager.instance.GetRemainingPieceGroupMasterList();
        // CannotMove needs at least one remaining group that fits nowhere, so an empty spawner is
        // not a loss here. Timeout is added only together with CannotMove, so running out of time
        // alone does not end the round.
        if (remainingPieceGroupMasters.Count > 0 && !CanPlaceSomePiece(remainingPieceGroupMasters)) {
             loseConditions.Add(LoseCondition.CannotMove);

            if (_remainingSeconds <= 0.0f) {
                _isTimeout = true;
                loseConditions.Add(LoseCondition.Timeout);
            }
        }
        
        return loseConditions;
    }

    private bool IsLoseConditionFullfilled () {
        // Any fulfilled condition counts as a loss.
        return GetLoseConditionsFullfilled().Count > 0;
    }

    #endregion

    #region Blast_checker

    /* Returns whether the player blasts a row or a column */
    private bool WouldCauseABlast (GridSlot gSlot) {
        // The slot itself is skipped. Its column would blast if every other slot in the column is
        // blastable, and the same holds for its row. Example: seven filled slots in row 2 and an
        // empty available (2,5) give true.
        bool rowWouldBlast = true, columnWouldBlast = true;
        GridSlot checkedSlot;
        for (int row = 0; row < GetGridRowsAmount(); row++) {
            checkedSlot = GetGridSlot(row, gSlot.column);
            if (!checkedSlot.IsSame(gSlot)) {
                columnWouldBlast &= checkedSlot.IsBlastable();
            }
        }
        for (int column = 0; column < GetGridColumnsAmount(); column++) {
            checkedSlot = GetGridSlot(gSlot.row, column);
            if (!checkedSlot.IsSame(gSlot)) {
                rowWouldBlast &= checkedSlot.IsBlastable();
            }
        }
        return gSlot.IsAvailableForPlayerPiece() && (rowWouldBlast || columnWouldBlast);
    }

    /* Returns whether the player blasts a row or a column */
    private bool WouldCauseABlast (List<GridSlot> gSlots) {
        GridSlot checkedGridSlot;
        bool rowMatch = false, columnMatch = false;

        foreach (GridSlot gSlot in gSlots) {
            bool rowWouldBlast = true, columnWouldBlast = true;

            for (int i = 0; i < GetGridRowsAmount(); i++) {
                checkedGridSlot = GetGridSlot(i, gSlot.column);
                // The slot list is scanned for each cell, so the cost grows with list size times
                // line length.
                if (!gSlots.Exists((GridSlot slot) => { return slot.IsSame(checkedGridSlot); })) {
                    columnWouldBlast &= checkedGridSlot.IsBlastable();
                }
            }

            for (int i = 0; i < GetGridColumnsAmount(); i++) {
                checkedGridSlot = GetGridSlot(gSlot.row, i);
                if (!gSlots.Exists((GridSlot slot) => { return slot.IsSame(checkedGridSlot); })) {
                    rowWouldBlast &= checkedGridSlot.IsBlastable();
                }
            }
            rowMatch |= rowWouldBlast;
            columnMatch |= columnWouldBlast;
        }

        return rowMatch || columnMatch;
    }

    // Returns the places that would blast if a piece is placed on a place
    public List<GridSlot> GetPossibleGridSlotsToBlast (List<GridSlot> newGridSlots) {
        List<GridSlot> gridSlotList = new List<GridSlot>();
        List<GridSlot> auxBlastList = new List<GridSlot>();
        GridSlot checkedGridSlot = null;

        foreach (GridSlot gridSlot in newGridSlots) {
            for (int i = 0; i < GetGridColumnsAmount(); i++) {
                checkedGridSlot = GetGridSlot(gridSlot.row, i);
                if (checkedGridSlot.IsBlastable()) {
                    if (!gridSlotList.Contains(checkedGridSlot)) {
                        auxBlastList.Add(checkedGridSlot);
                    }
                }
                else if (!newGridSlots.Contains(checkedGridSlot)) {
                    // The partial collection is discarded so a line that cannot complete adds
                    // nothing.
                    auxBlastList.Clear();
                    break;
                }
            }
            gridSlotList.AddRange(auxBlastList);
            auxBlastList.Clear();

            for (int i = 0; i < GetGridColumnsAmount(); i++) {
                checkedGridSlot = GetGridSlot(i, gridSlot.column);
                if (checkedGridSlot.IsBlastable()) {
                    if (!gridSlotList.Contains(checkedGridSlot)) {
                        auxBlastList.Add(checkedGridSlot);
                    }
                }
                else if (!newGridSlots.Contains(checkedGridSlot)) {
                    auxBlastList.Clear();
                    break;
                }
            }

            gridSlotList.AddRange(auxBlastList);
            auxBlastList.Clear();
        }
        return gridSlotList;
    }

    #endregion



    #region Multipliers

    public List<MultiplierPieceData> GetExistingMultiplierPieceDataList () {
        List<MultiplierPieceData> list = new List<MultiplierPieceData>();
        // Scans the serialized slot list rather than the dictionary, and takes at most one
        // multiplier per slot.
        foreach (GridSlot gridSlot in gridSlotBehaviourList) {
            if (gridSlot.GetPieceDataByPieceType(PieceType.Multiplier) != null) {
                list.Add((MultiplierPieceData)gridSlot.GetPieceDataByPieceType(PieceType.Multiplier));
            }
        }
        return list;
    }

    public int GetMultiplierToCreate (int blastsAmount) {
        // Blast count to multiplier: 2→2, 3→3, 4→5, 5→10, 6→20. Any other count, including 1,
        // gives 0, and CreateNewMultipliers then creates nothing.
        switch (blastsAmount) {
            case 2:
                return 2;
            case 3:
                return 3;
            case 4:
                return 5;
            case 5:
                return 10;
            case 6:
                return 20;
            default:
                return 0;
        }
    }

    #endregion



    #region Powerups

    /// <summary>
    /// Forwards the activation from PowerupsManager to this manager's listeners.
    /// </summary>
    public void OnPowerupActivated (PowerupType powerupType) {
        onPowerupSelected.SafeInvoke(powerupType);
    }

    // Returns whether the player still has jokers left
    public bool ActivateJokerPowerup () {
        // Acts only while waiting for a move. With no powerup active and jokers left, the held
        // group returns to the spawner and the joker activates. With the joker already active,
        // OnJokerPowerupUsed(false) is called. The return value reflects the joker count in every
        // phase.
        if (currentPhase == GameplayPhase.WaitingPlayerToMove) {
            if (PowerupsManager.instance.activePowerupType == PowerupType.None) {
                if (AccountManager.instance.GetPowerupAmount(PowerupType.Joker) > 0) {
                    // Put the already spawned pieces back to their places
                    PieceGroupManager.instance.ReturnPieceGroupToSpawner();
                    PowerupsManager.instance.ActivateJokerPowerup();
                }
            } else if (PowerupsManager.instance.activePowerupType == PowerupType.Joker) {
                PowerupsManager.instance.OnJokerPowerupUsed(false);
            }

        }
        return AccountManager.instance.GetPowerupAmount(PowerupType.Joker) > 0;
    }

    public void PlaceJokerPieceAt (GridSlot gSlot, Transform originTransform, System.Action callback = null) {
        // A joker is a pink regular piece created in the slot. It is then visually flown in from
        // originTransform.
        PieceData pieceData = CreateRegularPieceAtGridSlot(PieceColor.Pink, gSlot);
        PieceBehaviour pieceBehaviour = pieceData.pieceBehaviour;

        // Running tweens are killed first, so the flight starts from the origin position, at full
        // scale, flipped -180 degrees, and drawn on the front layer.
        pieceBehaviour.transform.DOKill();
        pieceBehaviour.transform.position = originTransform.position;
        pieceBehaviour.transform.localScale = Vector3.one;
        pieceBehaviour.transform.localRotation = Quaternion.Euler(0, 0, -180);
        pieceBehaviour.pieceGraphicsController.MoveAllRenderersToFrontLayer();

        float speed = 30f;
        // Travel time is the local distance to the slot centre divided by 30, so a piece 6 units
        // away takes 0.2 s.
        float time = pieceBehaviour.transform.localPosition.magnitude / speed;

        // After one 0.5-high jump to the slot centre, pooled particles play for 0.75 s, then a
        // scale punch follows. When the punch ends, layers are restored, the land sound plays, and
        // OnJokerMovementSuccess starts the blast chain before callback runs.
        pieceBehaviour.transform.DOLocalJump(Vector3.zero, 0.5f, 1, time).SetEase(PowerupsManager.instance.jokerMoveAnimationCurve)
             .OnComplete(() => {
                // Particles
                GameObject particlesObject = ObjectPool.instance.GetObjectForType("JokerPieceParticles", true);
                ParticleSystem particleSystem = particlesObject.GetComponent<ParticleSystem>();
                particleSystem.transform.position = pieceBehaviour.transform.position;
                particleSystem.Play();
                DOVirtual.DelayedCall(0.75f, () => {
                    ObjectPool.instance.PoolObject(particleSystem.gameObject);
                }, true);

                AudioManager.Instance.PlaySoundFX(AudioClipId.JokerFly);
                 pieceBehaviour.transform.DOPunchScale(Vector3.one / 3f, 0.2f, 10, 0)
                .OnComplete(() => {
                    pieceBehaviour.pieceGraphicsController.RefreshLayers();
                    AudioManager.Instance.PlaySoundFX(AudioClipId.JokerLand);
                    OnJokerMovementSuccess();
                    if (callback != null) {
                        callback();
                    }
                });
            });
        // Runs alongside the jump over the same time, turning the piece from -180 back to 0.
        pieceBehaviour.transform.DOLocalRotate(new Vector3(0, 0, 0), time, RotateMode.FastBeyond360);
    }

    #endregion

    #region UI_Buttons

    public virtual void MoveToGameplayScreen () {
        Navigation.MoveToScreenById(ScreenID.Gameplay);
    }

	public virtual void LeaveStartedGame () {
        // Input goes off and the spawned groups are removed before the level objects are hidden
        // and the lobby is shown.
        DisablePlayerInput();
		PieceGroupManager.instance.RemoveSpawnedPieceGroups();
        gameplayObjects.SetActive(false);
        Navigation.MoveToScreenById(ScreenID.MainLobby);
    }

    #endregion

    #region Actions

    public void OnPieceGroupPutInGrid (List<PieceAuxiliarData> pieceAuxiliarDataList) {
        // onPiecePlaced fires once per placed piece, then the placement score is applied once for
        // the whole group.
        foreach (PieceAuxiliarData pieceAuxiliarData in pieceAuxiliarDataList) {
            if (onPiecePlaced != null) {
                onPiecePlaced(pieceAuxiliarData);
            }
        }
        scoreController.ExecutePiecePlacedScore();
    }

    public void OnJokerPowerupUsed () {
        _jokerPowerupUses++;
        if (onJokerPiecePut != null) {
            onJokerPiecePut();
        }
    }

    private void OnPowerupStarted () {
    }

    private void OnPowerupClosed (bool appliedSuccessfully) {
        // Clearing this lets OnApplicationPause manage input again.
        _isPowerupBeingUsed = false;
    }

    private void OnSettingsOpened () {
        _isSettingsShowed = true;
    }

    private void OnSettingsClosed () {
        _isSettingsShowed = false;
    }

    #endregion


    // This method marks the grid slots pieces if they are target to blast
    public void SetPiecesAsBlastTargets (List<GridSlot> gridSlotsToBlast, PieceColor newColor) {
        // Slots with a regular piece are marked with newColor and removed from the previous set,
        // and whatever remains in that set is unmarked. Example: previous {A,B} and new {B,C} mark
        // B and C and unmark A.
        List<GridSlot> auxList = new List<GridSlot>();
        foreach (GridSlot gSlot in gridSlotsToBlast) {
            if (gSlot.HasRegularPiece()) {
                auxList.Add(gSlot);
                _previousRegularPiecesToBlast.Remove(gSlot);

                gSlot.SetRegularPiecesAsBlastTarget(newColor);
            }
        }

        foreach (GridSlot gSlot in _previousRegularPiecesToBlast) {
            gSlot.UnsetRegularPiecesAsBlastTarget();
        }
        _previousRegularPiecesToBlast = auxList;
    }

    private void RefreshSpawnerPiecesMaterial () {
        // Each spawned group refreshes its own piece shaders against the current grid.
        foreach (PieceGroupBehaviour piecegroup in PieceGroupManager.instance.GetPieceGroupBehaviourList()) {
            piecegroup.RefreshPiecesShader();
        }
    }

    public void SpawnNewPieces (bool forceChange, bool showHideAnimation, System.Action onSuccessCallback) {
        DisablePlayerInput();
        // Always requests 3 groups. A reported change bumps the counter and notifies listeners.
        // The loss check then runs, and onSuccessCallback is called only when the round is not
        // lost.
        PieceGroupManager.instance.SpawnPieceGroupBehaviours(3, forceChange, (bool changed) => {
            if (changed) {
                _spawnerChanges++;
                if (onNewPiecesSpawned != null) {
                    onNewPiecesSpawned();
                }
            }
            RefreshSpawnerPiecesMaterial();

            if (IsLoseConditionFullfilled()) {
                OnLoseConditionFullfilled();
            }
            else if (onSuccessCallback != null) {
                onSuccessCallback();
            }
        });
    }

    public void WinLevel () {
        // Public entry point that ends the round as won.
        OnWinConditionFullfilled();
    }

    #region Lose_game_animations

    private void PlayNoPossibleMovesAnimation (System.Action onFinished) {
        // The fail sound plays, then the random-order greying runs with a 2.4 s step cap and a 0.6
        // s total spread.
        AudioManager.Instance.PlaySoundFX(AudioClipId.LevelFailedFX);

        float maxPieceDuration = 2.4f;
        float totalDuration = 0.6f;
        NoPossibleMovesAnimation_RandomPieces(maxPieceDuration, totalDuration, onFinished);
    }

    private void ResetPlacedPiecesToPossibleMoves () {
        // Puts the enabled material back on every regular piece, undoing the greying from the loss
        // animation.
        int gridSize = GetGridRowsAmount();
        for (int row = gridSize-1; row >= 0; row--) {
            for (int column = 0; column < gridSize; column++) {
                if (GetGridSlot(row, column).HasRegularPiece()) {
                    GetGridSlot(row, column).GetPieceDataByPieceType(PieceType.Regular).pieceBehaviour.ChangeAllMaterials(SpritesManager.instance.pieceEnabledMaterial);
                }

            }
        }
    }

    /// <summary>
    /// Rows are grouped from the highest index down, and empty rows are skipped. With 4 rows, the
    /// step is 0.6 / 3 = 0.2 s and onFinished runs at 0.8 s. With one row, 1/0 is infinity in
    /// float, so the cap of 2.4 s applies.
    /// </summary>
    private void NoPossibleMovesAnimation_DescendingRows (float maxRowDuration, float totalDuration, System.Action onFinished) {
        List<List<PieceData>> rowsToAnimate = new List<List<PieceData>>();

        for (int row = GetGridRowsAmount() - 1; row >= 0; row--) {
            List<PieceData> currentRow = new List<PieceData>();

            for (int column = 0; column < GetGridRowsAmount(); column++) {
                if (GetGridSlot(row, column).HasRegularPiece()) {
                    currentRow.Add(GetGridSlot(row, column).GetPieceDataByPieceType(PieceType.Regular));
                }

            }

            if (currentRow.Count > 0) {
                rowsToAnimate.Add(currentRow);
            }
        }

        if (rowsToAnimate.Count > 0) {
            float delayPerRow = System.Math.Min((1.0f / (rowsToAnimate.Count - 1)) * totalDuration, maxRowDuration);
            for (int i = 0; i < rowsToAnimate.Count; i++) {
                for (int j = 0; j < rowsToAnimate[i].Count; j++) {
                    int auxRow = i, auxElem = j;

                    // The row and element indices are copied so each delayed call greys its own
                    // piece.
                    DOVirtual.DelayedCall(delayPerRow * auxRow, () => {
                        rowsToAnimate[auxRow][auxElem].pieceBehaviour.ChangeAllMaterials(SpritesManager.instance.pieceDisabledMaterial);
                    }, true);
                }
            }
            DOVirtual.DelayedCall(delayPerRow * rowsToAnimate.Count, () => {
                if (onFinished != null) {
                    onFinished();
                }
            }, true);
        }
        else if (onFinished != null) {
            onFinished();
        }
    }

    private void NoPossibleMovesAnimation_RandomPieces (float maxPieceDuration, float totalDuration, System.Action onFinished) {
        List<PieceData> piecesToAnimate = new List<PieceData>();

        int gridSize = GetGridRowsAmount();
        for (int row = 0; row < gridSize; row++) {
            for (int column = 0; column < gridSize; column++) {
                if (GetGridSlot(row, column).HasRegularPiece()) {
                    piecesToAnimate.Add(GetGridSlot(row, column).GetPieceDataByPieceType(PieceType.Regular));
                }

            }
        }

        if (piecesToAnimate.Count > 0) {
            // The step is the total spread over the piece count, capped. With 2.4 as the cap, 0.6
            // as the total and 40 pieces, the step is min(0.015, 2.4) = 0.015, so onFinished runs
            // at 0.6 s.
            float delayPerObject = System.Math.Min((1.0f / piecesToAnimate.Count) * totalDuration, maxPieceDuration);

            int i = 0;
            // Picks a random remaining piece, schedules it at i steps, then removes it, so each
            // piece greys exactly once in random order.
            while (piecesToAnimate.Count > 0) {
                PieceData auxPieceData = RandomGenerator.RandomFromList(piecesToAnimate);

                DOVirtual.DelayedCall(delayPerObject * i, () => {
                    AudioManager.Instance.PlayGreyShapeSound();
                    auxPieceData.pieceBehaviour.ChangeAllMaterials(SpritesManager.instance.pieceDisabledMaterial);
                }, true);

                piecesToAnimate.Remove(auxPieceData);
                i++;
            }
            // onFinished is scheduled one step after the last piece, so it runs once the last
            // piece has greyed.
            DOVirtual.DelayedCall(delayPerObject * i, () => {
                if (onFinished != null) {
                    onFinished();
                }
            }, true);
        }
        else if (onFinished != null) {
            onFinished();
        }
    }

    /// <summary>
    /// Groups pieces by row + column and greys each anti-diagonal together, from the highest sum
    /// down. On a full 8x8 grid there are 15 diagonals, the step is 0.6 / 14 ≈ 0.043 s, and
    /// onFinished runs after 15 steps, about 0.64 s.
    /// </summary>
    private void NoPossibleMovesAnimation_Diagonal (float maxDiagonalDuration, float totalDuration, System.Action onFinished) {
        Dictionary<int, List<GridSlot>> gridSlotsToAnimate = new Dictionary<int, List<GridSlot>>();

        int gridSize = GetGridRowsAmount();
        for (int row = 0; row < gridSize; row++) {
            for (int column = 0; column < gridSize; column++) {
                if (GetGridSlot(row, column).HasRegularPiece()) {
                    if (!gridSlotsToAnimate.ContainsKey(row + column)) {
                        gridSlotsToAnimate.Add(row + column, new List<GridSlot>());
                    }
                    gridSlotsToAnimate[row + column].Add(GetGridSlot(row, column));
                }

            }
        }

        if (gridSlotsToAnimate.Keys.Count > 0) {
            List<int> gridSlotsIndex = new List<int>(gridSlotsToAnimate.Keys);
            gridSlotsIndex.Sort();
            gridSlotsIndex.Reverse();

            float delayPerDiagonal = System.Math.Min((1.0f / (gridSlotsToAnimate.Keys.Count - 1)) * totalDuration, maxDiagonalDuration);

            int i = 0;
            foreach (int key in gridSlotsIndex) {
                for (int j = 0; j < gridSlotsToAnimate[key].Count; j++) {
                    int auxElem = j;

                    // Each delayed call reads the slot's regular piece when it fires, not when it
                    // is scheduled.
                    DOVirtual.DelayedCall(delayPerDiagonal * i, () => {
                        gridSlotsToAnimate[key][auxElem].GetPieceDataByPieceType(PieceType.Regular).pieceBehaviour.ChangeAllMaterials(SpritesManager.instance.pieceDisabledMaterial);
                    }, true);
                }
                i++;
            }

            DOVirtual.DelayedCall(delayPerDiagonal * i, () => {
                if (onFinished != null) {
                    onFinished();
                }
            }, true);
        }
        else {
            if (onFinished != null) {
                onFinished();
            }
        }
    }

    #endregion
}

/// <summary>
/// None marks that no powerup is active. PrepareInitialSetup resets to it, and ActivateJokerPowerup
/// requires it before activating a joker.
/// </summary>
public enum PowerupType {
    None,

    ChangePiece,

    FreeRow,

    PeekPowerup,

    Joker
}
