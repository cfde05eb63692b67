/*
 * Per-piece game state: type, color, life, placement state and links to its grid slot and
 * behaviour. Type-specific settings come from a PieceMaster looked up on each access, so
 * PieceMasterProvider must be loaded before any constructor reads life. Destroy and Remove report
 * through the onDestroyed and onRemoved callbacks, and the blast-target methods swap the shown
 * color while keeping originalColor.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PieceData
{
    public PieceType pieceType;
    public PieceColor pieceColor;
    public PieceColor originalColor;
    public int remainingLife;

    private PieceState _pieceState;
    public PieceBehaviour pieceBehaviour;
    public GridSlot gridSlot;
    private bool _isBlastTarget;

    public Action<PieceData> onPieceStateChanged;
    public Action<PieceData> onDestroyed;
    public Action<PieceData> onRemoved;

    public PieceData() { }

    /// <summary>
    /// Registers itself with the slot; the group constructor below does not.
    /// </summary>
    public PieceData(GridSlot gSlot)
    {
        gridSlot = gSlot;
        remainingLife = pieceMaster.life;
        gSlot.AddPieceData(this);
    }

    public PieceData(PieceType pieceType, PieceColor pieceColor, GridSlot gSlot) 
    {
        this.pieceType = pieceType;
        this.pieceColor = pieceColor;
        originalColor = pieceColor;
        remainingLife = pieceMaster.life;
        gridSlot = gSlot;
        gSlot.AddPieceData(this);
    }

    /// <summary>
    /// Builds a Regular piece tied to an existing behaviour without adding it to gSlot.
    /// </summary>
    public PieceData(PieceGroupData pieceGroupData, PieceBehaviour pBehaviour, GridSlot gSlot)
    { 
        pieceType = PieceType.Regular;
        pieceColor = pieceGroupData.pieceColor;
        originalColor = pieceGroupData.pieceColor;
        remainingLife = pieceMaster.life;
        pieceBehaviour = pBehaviour;
        this.gridSlot = gSlot;
    }

    /// <summary>
    /// Not cached: each read queries the provider and is null if the type has no entry.
    /// </summary>
    public PieceMaster pieceMaster
    {
        get
        {
            return PieceMasterProvider.instance.GetPieceMaster(pieceType);
        }
    }

    public PieceState pieceState
    {
        get
        {
            return _pieceState;
        }

        set
        {
            _pieceState = value;
        }
    }

    public static PieceData CreateRegularPieceData(PieceColor pieceColor, GridSlot gSlot)
    {
        return new PieceData(PieceType.Regular, pieceColor, gSlot);
    }

    public void PlaceOnGridSlot(GridSlot gSlot)
    {
        // State is set before RefreshLayers runs, since the layer choice reads it.
        this.pieceState = PieceState.Placed;
        this.gridSlot = gSlot;
        
        if(pieceBehaviour != null)
        {
            pieceBehaviour.pieceGraphicsController.RefreshLayers();
        }
    }

    public virtual bool Damage(int damageAmount, DamageSource damageSource, GridSlot attackOrigin = null)
    {
        // Only the master's damage source or a drill hurts the piece, but the result reports life
        // <= 0 either way; life 2 hit twice for 1 by a matching source gives false, then true.
        if(pieceMaster.damageSource == damageSource || damageSource == DamageSource.Drill)
        {
            remainingLife -= damageAmount;

            if (pieceBehaviour != null)
            {
                pieceBehaviour.RefreshGraphics(null);
            }
        }

        return remainingLife <= 0;
    }

    public virtual void Destroy()
    {
        // Life is forced to zero before listeners run, so they see the piece as dead.
        remainingLife = 0;
        
        if(onDestroyed != null) 
        { 
            onDestroyed(this);
        }
    }

    public virtual void Remove()
    {
        if(onRemoved != null)
        {
            onRemoved(this);
        }
    }

    public virtual bool CanBeBlasted()
    {
        return pieceMaster.isBlastable;
    }

    public void SetAsBlastTarget(PieceColor newColor)
    {
        this.pieceColor = newColor;
        
        if(pieceBehaviour != null)
        {
            pieceBehaviour.RefreshGraphics(null);

            // The flag stops repeated calls from restarting the shake; it is set even without a
            // behaviour.
            if(!_isBlastTarget)
            {
                pieceBehaviour.StartPieceShake();
            }
        }

        _isBlastTarget = true;
    }

    public void UnsetAsBlastTarget()
    {
        this._isBlastTarget = false;
        // Restores the color kept at construction, undoing any blast recolor.
        this.pieceColor = originalColor;

        if (pieceBehaviour != null)
        {
            pieceBehaviour.RefreshGraphics(null);
            pieceBehaviour.StopPieceShake();
        }
    }
}
