/*
 * Sprite-based graphics for a piece: picks the sprite from type and color and sets sorting and
 * physics layers from the piece's state.
 */
using UnityEngine;

public class PieceSpriteController : PieceGraphicsController
{
    public SpriteRenderer mySpriteRenderer;

    public override void Init(PieceBehaviour pieceBehaviour)
    {
        base.Init(pieceBehaviour);
    }

    public override void RefreshGraphics()
    {
        RefreshSprite();
        RefreshLayers();
        // No animation runs here, so the end callback fires right after the refresh.
        onAnimationEnded?.Invoke();
    }

    protected virtual void RefreshSprite()
    {
        mySpriteRenderer.sprite = SpritesManager.instance.GetPieceSprite(pieceData.pieceType, pieceData.pieceColor, 1);
    }

    public override void RefreshLayers()
    {
        switch (pieceData.pieceState)
        {
            case PieceState.InSpawner:
                mySpriteRenderer.sortingLayerName = "SpawnedPiece"; 
                gameObject.layer = LayerMask.NameToLayer("Piece");
                break;
            case PieceState.Picked:
                mySpriteRenderer.sortingLayerName = "PickedPiece";
                gameObject.layer = LayerMask.NameToLayer("Piece");
                break;
            case PieceState.Placed:
            default:
                mySpriteRenderer.sortingLayerName = pieceData.pieceMaster.placedSortingLayer;
                gameObject.layer = LayerMask.NameToLayer("PlacedPiece");
                break;
        }
    }
}
