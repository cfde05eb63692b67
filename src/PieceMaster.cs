/*
 * Per-type piece settings such as life, blastability, accepted damage source and the sorting layer
 * used once placed, with JSON round-tripping through JsonSerializerUtil.
 */
using UnityEngine;

[System.Serializable]
public class PieceMaster
{
    public PieceType type;
    public bool isBlastable;
    public bool isDamageable;
    public int life;
    public DamageSource damageSource;
    public bool isSolid;
    public string placedSortingLayer;
    public int orderInLayer;

    public string Serialize()
    {
        return JsonSerializerUtil.SerializeObject<PieceMaster>(this);
    }

    public static PieceMaster Deserialize(string json)
    {
        return JsonSerializerUtil.DeserializeObject<PieceMaster>(json);
    }
}
