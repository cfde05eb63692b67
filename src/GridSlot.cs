using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One cell of the board. Holds the pieces on it (at most a regular piece and a multiplier under
/// it); a piece leaves the list when its data is destroyed or removed.
/// </summary>
public class GridSlot : MonoBehaviour
{
    [Header("Set by GridArranger")]
    public int row;
    public int column;

    [Header("Set in editor")]
    public Transform pieceBehaviourParent;

    public List<PieceData> pieces = new List<PieceData>();

    private void Awake()
    {
        // Without a dedicated child the pieces hang from the slot itself.
        if (pieceBehaviourParent == null)
        {
            pieceBehaviourParent = transform;
        }
    }

    public static int GetIndexCode(GridSlot gridSlot)
    {
        return GetIndexCode(gridSlot.row, gridSlot.column);
    }

    /// <summary>
    /// Unique per cell while columns stay below 100, e.g. row 3 column 7 gives 307.
    /// </summary>
    public static int GetIndexCode(int row, int column)
    {
        return row * 100 + column;
    }

    #region Pieces

    public void AddPieceData(PieceData pieceData)
    {
        if (pieceData == null || pieces.Contains(pieceData))
        {
            return;
        }

        // The type is not read here: a multiplier registers from its base constructor, before
        // its pieceType is set.
        pieces.Add(pieceData);
        pieceData.onDestroyed += OnPieceDataLeft;
        pieceData.onRemoved += OnPieceDataLeft;
    }

    private void OnPieceDataLeft(PieceData pieceData)
    {
        pieceData.onDestroyed -= OnPieceDataLeft;
        pieceData.onRemoved -= OnPieceDataLeft;
        pieces.Remove(pieceData);
    }

    /// <summary>
    /// Empties the slot and destroys the views of its pieces.
    /// </summary>
    public void ClearAll()
    {
        foreach (PieceData pieceData in pieces)
        {
            pieceData.onDestroyed -= OnPieceDataLeft;
            pieceData.onRemoved -= OnPieceDataLeft;

            if (pieceData.pieceBehaviour != null)
            {
                Destroy(pieceData.pieceBehaviour.gameObject);
            }
        }

        pieces.Clear();
    }

    public PieceData GetPieceDataByPieceType(PieceType pieceType)
    {
        foreach (PieceData pieceData in pieces)
        {
            if (pieceData.pieceType == pieceType)
            {
                return pieceData;
            }
        }

        return null;
    }

    #endregion Pieces

    #region Queries

    public bool HasRegularPiece()
    {
        return GetPieceDataByPieceType(PieceType.Regular) != null;
    }

    public bool HasSolidPiece()
    {
        foreach (PieceData pieceData in pieces)
        {
            if (pieceData.pieceMaster.isSolid)
            {
                return true;
            }
        }

        return false;
    }

    public bool IsAvailableForPlayerPiece()
    {
        return !HasSolidPiece();
    }

    /// <summary>
    /// A slot completes a line only when it holds a solid piece and every solid piece on it can be
    /// blasted; a multiplier alone on an empty cell does not count.
    /// </summary>
    public bool IsBlastable()
    {
        bool hasSolidPiece = false;
        foreach (PieceData pieceData in pieces)
        {
            if (pieceData.pieceMaster.isSolid)
            {
                if (!pieceData.CanBeBlasted())
                {
                    return false;
                }
                hasSolidPiece = true;
            }
        }

        return hasSolidPiece;
    }

    /// <summary>
    /// The multiplier of the multiplier piece on this slot, 1 without one.
    /// </summary>
    public int GetMultiplier()
    {
        MultiplierPieceData multiplierPieceData = GetPieceDataByPieceType(PieceType.Multiplier) as MultiplierPieceData;

        return multiplierPieceData != null ? multiplierPieceData.multiplier : 1;
    }

    public bool IsSame(GridSlot gridSlot)
    {
        return gridSlot != null && gridSlot.row == row && gridSlot.column == column;
    }

    #endregion Queries

    #region Blasts

    public void SetRegularPiecesAsBlastTarget(PieceColor pieceColor)
    {
        foreach (PieceData pieceData in pieces)
        {
            if (pieceData.pieceType == PieceType.Regular)
            {
                pieceData.SetAsBlastTarget(pieceColor);
            }
        }
    }

    public void UnsetRegularPiecesAsBlastTarget()
    {
        foreach (PieceData pieceData in pieces)
        {
            if (pieceData.pieceType == PieceType.Regular)
            {
                pieceData.UnsetAsBlastTarget();
            }
        }
    }

    /// <summary>
    /// Every blastable piece on the slot takes one point of blast damage; returns the pieces left
    /// without life. The caller destroys them, which takes them off the slot.
    /// </summary>
    public List<PieceData> ReceiveBlastDamage()
    {
        List<PieceData> destroyedPieces = new List<PieceData>();

        foreach (PieceData pieceData in new List<PieceData>(pieces))
        {
            if (pieceData.CanBeBlasted() && pieceData.Damage(1, DamageSource.Blast))
            {
                destroyedPieces.Add(pieceData);
            }
        }

        return destroyedPieces;
    }

    #endregion Blasts
}
