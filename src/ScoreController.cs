/*
 * Keeps the game score and shows floating score text. During play it subscribes to GameplayManager
 * events and only queues placed pieces, blasts and blasted pieces. Nothing is scored until
 * ExecutePiecePlacedScore and ExecuteBlastScore are called; they turn the queues into points using
 * BalanceParameters.parameters, spawn pooled text at the relevant grid positions and clear what
 * they used. A blast's multiplier is the product of the multipliers of pieces blasted since the
 * last ExecuteBlastScore, so those pieces must be queued before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class ScoreController : MonoBehaviour
{
    [SerializeField] public ObjectPool objectPool;

    [SerializeField] public Transform floatingComboTransform;

    #region Score

    private int _score;

    public int score
    {
        get { return _score; }
        set
        {
            _score = value;
            // Fires on every assignment, including Init's reset to 0.
            onScoreChanged.SafeInvoke<int>(score);
        }
    }

    public Action<int> onScoreChanged;

    /// <summary>
    /// Raised by AddScore only for positive amounts, and once by Init.
    /// </summary>
    public Action onScoreEarned;

    #endregion

    /// <summary>
    /// Seconds added between consecutive blast popups so they appear one after another.
    /// </summary>
    public float deltaBlastDelay = 0.01f;

    /// <summary>
    /// These queues are filled by the GameplayManager events and emptied by the Execute methods or
    /// by ResetPendingScoreStructures.
    /// </summary>
    private List<PieceAuxiliarData> pendingPlacedPieceDataToScore = new List<PieceAuxiliarData>();
    private List<BlastData> pendingBlastDataToScore = new List<BlastData>();
    private List<PieceAuxiliarData> destroyedPiecesToScore = new List<PieceAuxiliarData>();

    public void Init()
    {
        score = 0;
        onScoreEarned.SafeInvoke();

        // Removing the handlers first keeps repeated Init calls from subscribing twice; removing a
        // handler that was never added does nothing.
        DeregisterToEvents();
        RegisterToEvents();
    }

    public void ResetPendingScoreStructures()
    {
        pendingPlacedPieceDataToScore.Clear();
        pendingBlastDataToScore.Clear();
        destroyedPiecesToScore.Clear();
    }

    public void RegisterToEvents()
    {
        GameplayManager.instance.onPiecePlaced += AddPiecePlaced;
        GameplayManager.instance.onBlast += AddBlast;
        GameplayManager.instance.onPieceBlasted += AddPieceBlasted;
    }

    public void DeregisterToEvents()
    {
        GameplayManager.instance.onPiecePlaced -= AddPiecePlaced;
        GameplayManager.instance.onBlast -= AddBlast;
        GameplayManager.instance.onPieceBlasted -= AddPieceBlasted;
    }

    public void AddPiecePlaced(PieceAuxiliarData piece)
    {
        pendingPlacedPieceDataToScore.Add(piece);
    }

    public void AddBlast(BlastData blast)
    {
        pendingBlastDataToScore.Add(blast);
    }

    public void AddPieceBlasted(PieceAuxiliarData piece)
    {
        Debug.Log("AddPieceBlasted: " + piece.multiplier + " - " + piece.pieceType);

        destroyedPiecesToScore.Add(piece);
    }

    public void ExecutePiecePlacedScore()
    {
        // Each queued entry counts as one cell: with 10 points per cell and 4 entries this scores
        // 40.
        int placedScore = BalanceParameters.parameters.scoringParameters.placeBlock_pointsPerCell *
                    pendingPlacedPieceDataToScore.Count;
        if (pendingPlacedPieceDataToScore.Count > 0)
        {
            ShowPlacedPiecesScore(placedScore);
        }

        AddScore(placedScore);
        pendingPlacedPieceDataToScore.Clear();
    }

    public void ExecuteBlastScore()
    {
        int blastScore = 0;

        // Sorts blasts by position in descending order, so their popups appear in that order with
        // growing delay.
        pendingBlastDataToScore.Sort((BlastData b1, BlastData b2) => b2.position - b1.position);
        // Example: 100 points per row or column with blasted pieces of multipliers 2 and 3 gives
        // 600 per blast, so two blasts score 1200, shown at delays 0 and deltaBlastDelay.
        int pointsPerRowColumn = BalanceParameters.parameters.scoringParameters.blast_pointsPerRowColumn *
                                 GetCurrentUnappliedMultiplier();

        float delay = 0;
        int multiplier = GetCurrentUnappliedMultiplier();
        foreach (var blast in pendingBlastDataToScore)
        {
            blastScore += pointsPerRowColumn;
            ShowBlastScore(pointsPerRowColumn, blast, multiplier, delay);
            delay += deltaBlastDelay;
        }

        AddScore(blastScore);
        pendingBlastDataToScore.Clear();
        // Clearing the blasted pieces here means their multipliers apply to this batch of blasts
        // only.
        destroyedPiecesToScore.Clear();
    }

    public void ShowScoreAt(int scoreAmount, Vector3 position, PieceColor pieceColor)
    {
        FloatingScoreTextAnimation floatingScore;

        // The text object comes from the pool, and the completion callback hands it back once its
        // animation finishes.
        GameObject floatingPoints = objectPool.GetObjectForType("FloatingScoreText", false);
        floatingScore = floatingPoints.GetComponent<FloatingScoreTextAnimation>();
        floatingScore.Init(
            scoreAmount,
            pieceColor,
            position,
            true,
            () =>
            {
                floatingScore.Disable();
                objectPool.PoolObject(floatingPoints);
            }
        );
    }

    /// <summary>
    /// Works like the colour overload, but builds the text from the gem multiplier instead of a
    /// colour.
    /// </summary>
    public void ShowScoreAt(int scoreAmount, Vector3 position, int gemMultiplier)
    {
        FloatingScoreTextAnimation floatingScore;

        GameObject floatingPoints = objectPool.GetObjectForType("FloatingScoreText", false);
        floatingScore = floatingPoints.GetComponent<FloatingScoreTextAnimation>();
        floatingScore.Init(
            scoreAmount,
            gemMultiplier,
            position,
            true,
            () =>
            {
                floatingScore.Disable();
                objectPool.PoolObject(floatingPoints);
            }
        );
    }

    public void ShowComboAt(int comboAmount, Vector3 position)
    {
        FloatingBlastComboAnimation floatingCombo;

        GameObject floatingPoints = objectPool.GetObjectForType("FloatingBlastComboText", false);
        floatingCombo = floatingPoints.GetComponent<FloatingBlastComboAnimation>();
        floatingCombo.Init(
            comboAmount,
            position,
            true,
            () =>
            {
                floatingCombo.Disable();
                objectPool.PoolObject(floatingPoints);
            }
        );
    }

    public int GetCurrentUnappliedMultiplier()
    {
        // Starts at 1 so an empty queue leaves scores unchanged; a piece with multiplier 0 would
        // zero the blast points.
        int currentMultiplierToApply = 1;
        foreach (PieceAuxiliarData piece in destroyedPiecesToScore)
        {
            currentMultiplierToApply *= piece.multiplier;
        }

        return currentMultiplierToApply;
    }

    public void ShowPlacedPiecesScore(int scoreToShow)
    {
        if (pendingPlacedPieceDataToScore.Count > 0)
        {
            // Starts below the grid and takes the largest x and largest y separately. The popup
            // therefore sits at the top-right corner of the pieces' bounds, which need not match
            // any one slot, and takes its colour from the first queued piece.
            Vector3 upperRight = new Vector3(-99f, -99f, 0);
            foreach (var pieceData in pendingPlacedPieceDataToScore)
            {
                if (upperRight.x < pieceData.gridSlot.transform.position.x)
                {
                    upperRight = new Vector3(
                        pieceData.gridSlot.transform.position.x,
                        upperRight.y,
                        upperRight.z
                    );
                }

                if (upperRight.y < pieceData.gridSlot.transform.position.y)
                {
                    upperRight = new Vector3(
                        upperRight.x,
                        pieceData.gridSlot.transform.position.y,
                        upperRight.z
                    );
                }
            }

            ShowScoreAt(scoreToShow, upperRight, pendingPlacedPieceDataToScore.First<PieceAuxiliarData>().pieceColor);
        }
    }

    public void ShowBlastScore(int scoreToShow, BlastData blastData, int gemMultiplier, float delay)
    {
        // The popup goes at the average of the blasted slots' positions, so the list needs at
        // least one slot.
        Vector3 midPosition = Vector3.zero;
        foreach (var slot in blastData.gridSlotsToBlast)
        {
            midPosition += slot.transform.position;
        }

        midPosition /= blastData.gridSlotsToBlast.Count;

        // DOTween waits the given delay before spawning the text, using the midPosition captured
        // by the closure.
        DOVirtual.DelayedCall(delay, () =>
        {
            ShowScoreAt(scoreToShow, midPosition, gemMultiplier);
        });
    }

    public void AddScore(int amount)
    {
        if (onScoreEarned != null && amount > 0)
        {
            onScoreEarned.Invoke();
        }

        // Clamps at 0: with score 5 and amount -10 the score becomes 0.
        score = Math.Max(0, score + amount);
    }
}
