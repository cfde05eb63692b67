/*
 * Scene singleton that loads every PieceMaster from a JSON text asset into a dictionary keyed by
 * PieceType during Awake, then answers lookups from it. The first instance to wake keeps the role;
 * any later one destroys its own GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class PieceMasterProvider : MonoBehaviour
{
    public static PieceMasterProvider instance;
    public TextAsset pieceMastersJson;

    Dictionary<PieceType, PieceMaster> _piecesMasters = new Dictionary<PieceType, PieceMaster>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            
            LoadPieceMasters();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void LoadPieceMasters()
    {
        string jsonString = pieceMastersJson.text;
        // Replaces the whole dictionary, so the asset must list every type that will be looked up.
        _piecesMasters = JsonSerializerUtil.DeserializeObject<Dictionary<PieceType, PieceMaster>>(jsonString);
    }

    public PieceMaster GetPieceMaster(PieceType pieceType)
    {
        // A missing type yields null after a log line rather than throwing; PieceData reads fields
        // off the result directly.
        PieceMaster pieceMaster = _piecesMasters.ContainsKey(pieceType) ? _piecesMasters[pieceType] : null;
        
        if(pieceMaster == null)
        {
            Debug.Log("PieceMaster for " + pieceType + " is null");
        }

        return pieceMaster;
    }

    public List<PieceMaster> GetPieceMasterList()
    {
        // A new list, so callers can change it without touching the dictionary; the PieceMaster
        // objects are shared.
        return new List<PieceMaster>(_piecesMasters.Values);
    }

    //only for debugging purposes and setting PieceMasters
    [ContextMenu("PrintPieceMasters")]
    public void PrintPieceMasters()
    {
        Debug.Log(JsonSerializerUtil.SerializeObject<Dictionary<PieceType,PieceMaster>>(_piecesMasters));
    }
}
