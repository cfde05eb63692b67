using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the sprites of the pieces. The art is not bundled: every sprite is a blank
/// placeholder, made once per key and named after it, so pieces of different type, colour or
/// multiplier still tell apart.
/// </summary>
public class SpritesManager : MonoBehaviour
{
    public static SpritesManager instance;

    [Header("Set in editor")]
    public Material pieceEnabledMaterial;
    public Material pieceDisabledMaterial;

    private Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

    private void Awake()
    {
        instance = this;
    }

    public Sprite GetPieceSprite(PieceType pieceType, PieceColor pieceColor, int multiplier)
    {
        return GetSprite("Piece_" + pieceType + "_" + pieceColor + (multiplier > 1 ? "_x" + multiplier : ""));
    }

    public Sprite GetMultiplierPieceSprite(int multiplier)
    {
        return GetSprite("Multiplier_x" + multiplier);
    }

    public Sprite GetMultiplierBlastSprite(int multiplier)
    {
        return GetSprite("MultiplierBlast_x" + multiplier);
    }

    private Sprite GetSprite(string key)
    {
        Sprite sprite;
        if (!_sprites.TryGetValue(key, out sprite))
        {
            sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            sprite.name = key;
            _sprites.Add(key, sprite);
        }

        return sprite;
    }
}
