/*
 * Loads the piece group catalogue from two JSON text assets when the first instance wakes. One
 * asset lists base shapes, each expanded into its allowed rotations; the other lists shapes with
 * their weights. Lookups go by shape and then by rotation through PieceGroupRotationsCollection.
 * That class turns the base grid 90 degrees clockwise step by step and keeps only the rotations
 * the base lists as valid. The static instance is set once, so callers reach the data through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PieceGroupMasterProvider : MonoBehaviour
{
    public static PieceGroupMasterProvider instance = null;
    public TextAsset pieceGroupMastersJson;
    public TextAsset weightedPieceGroupShapesJson;
    /// <summary>
    /// Keyed by shape, so a shape listed twice in the JSON makes Add throw during Awake.
    /// </summary>
    private Dictionary<PieceGroupShape, PieceGroupRotationsCollection> _piecesGroupCollection = new Dictionary<PieceGroupShape, PieceGroupRotationsCollection>();
    private WeightedList<PieceGroupShape> _weightedPieceGroupShapeList = new WeightedList<PieceGroupShape>();

    void Awake()
    {
        // If the intance variable is not already set,
        // set it to this object.
        if (instance == null)
        {
            instance = this;
            LoadPiecesGroupCollection();
            LoadWeightedPiecesGroupCollection();
        }
        // Otherwise, destroy this object. There can only be one.
        else
        {
            // Later copies remove their whole GameObject, so only the first instance's JSON is
            // ever loaded.
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    private void LoadPiecesGroupCollection()
    {
        string jsonText = pieceGroupMastersJson.text;
        List<PieceGroupMaster> pieceGroupMasterList = JsonSerializerUtil.DeserializeObject<List<PieceGroupMaster>>(jsonText);
        foreach (PieceGroupMaster availablePieceGroup in pieceGroupMasterList)
        {
            // Each entry becomes the Rotation_0 base of its shape, whatever its own rotation field
            // holds; the collection derives the other rotations from its grid.
            _piecesGroupCollection.Add(availablePieceGroup.pieceGroupShape, new PieceGroupRotationsCollection(availablePieceGroup.pieceGroupShape, availablePieceGroup));
        }
    }

    private void LoadWeightedPiecesGroupCollection()
    {
        string jsonText = weightedPieceGroupShapesJson.text;
        // Clearing first keeps a repeated load from adding each weight twice.
        _weightedPieceGroupShapeList.Clear();
        List<WeightedElement<PieceGroupShape>> weightedShapeList = JsonSerializerUtil.DeserializeObject<List<WeightedElement<PieceGroupShape>>>(jsonText);
        foreach (WeightedElement<PieceGroupShape> weightedElement in weightedShapeList)
        {
            _weightedPieceGroupShapeList.Add(weightedElement.element, weightedElement.weight);
        }
    }

    public PieceGroupMaster GetPieceGroupMaster(PieceGroupShape pieceGroupShape, Rotation rotation)
    {
        // Throws when the shape is unknown or the rotation wasn't built for it.
        return _piecesGroupCollection[pieceGroupShape].GetPieceGroupMaster(rotation);
    }

    public List<Rotation> GetValidRotations(PieceGroupShape pieceGroupShape)
    {
        // This is the collection's own list, which GetAllPieceGroupMasters walks, so changing it
        // changes later results.
        return _piecesGroupCollection[pieceGroupShape].validRotations;
    }

    public List<PieceGroupMaster> GetAllPieceGroupMastersByShape(PieceGroupShape pieceGroupShape)
    {
        return _piecesGroupCollection[pieceGroupShape].GetAllPieceGroupMasters();
    }

    public List<PieceGroupMaster> GetAllPieceGroupMasters()
    {
        // Order follows the dictionary's enumeration of shapes, with each shape's rotations in the
        // order they were built.
        List<PieceGroupMaster> allPieceGroupMasters = new List<PieceGroupMaster>();
        foreach (PieceGroupRotationsCollection pieceGroupRotationsCollection in _piecesGroupCollection.Values)
        {
            allPieceGroupMasters.AddRange(pieceGroupRotationsCollection.GetAllPieceGroupMasters());
        }
        return allPieceGroupMasters;
    }

    public WeightedList<PieceGroupShape> GetWeightedPieceGroupShapes()
    {
        return _weightedPieceGroupShapeList;
    }

    [ContextMenu("PrintCollections")]
    public void PrintCollections()
    {
        Debug.Log(JsonSerializerUtil.SerializeObject(_piecesGroupCollection));
    }

}

public class PieceGroupRotationsCollection
{
    public PieceGroupShape pieceGroupShape;
    public Dictionary<Rotation, PieceGroupMaster> pieceGroupMasterRotationList;
    public List<Rotation> validRotations;

    public PieceGroupRotationsCollection(PieceGroupShape pieceGroupShape, PieceGroupMaster basePieceGroupMaster)
    {
        this.pieceGroupShape = pieceGroupShape;
        this.validRotations = new List<Rotation>();
        this.pieceGroupMasterRotationList = new Dictionary<Rotation, PieceGroupMaster>();
        // The base is always stored and listed as Rotation_0, even when its validRotations leave
        // that value out.
        this.pieceGroupMasterRotationList.Add(Rotation.Rotation_0, basePieceGroupMaster);
        this.validRotations.Add(Rotation.Rotation_0);
        FillPieceGroupMasterRotationList();
    }

    public PieceGroupMaster GetPieceGroupMaster(Rotation rotation)
    {
        return pieceGroupMasterRotationList[rotation];
    }

    public List<PieceGroupMaster> GetAllPieceGroupMasters()
    {
        List<PieceGroupMaster> piecesGroup = new List<PieceGroupMaster>();
        foreach (Rotation validRotation in validRotations)
        {
            piecesGroup.Add(GetPieceGroupMaster(validRotation));
        }
        return piecesGroup;
    }

    private void FillPieceGroupMasterRotationList()
    {
        PieceGroupMaster initialPieceGroupMaster = pieceGroupMasterRotationList[Rotation.Rotation_0];
        List<List<bool>> rotatedMatrix = initialPieceGroupMaster.piecesStructure;

        // The grid turns on every step, even when that rotation is skipped, so Rotation value i
        // always gets the base turned clockwise i times. With valid rotations 0 and 2: step 1
        // turns and stores nothing, step 2 stores the 180 degree grid, and step 3 turns and is
        // dropped.
        for (int i = 1; i < 4; i++)
        {
            rotatedMatrix = MatrixUtils.RotateMatrix90Clockwise(rotatedMatrix);
            if (initialPieceGroupMaster.validRotations.Contains((Rotation)i))
            {
                pieceGroupMasterRotationList.Add((Rotation)i, new PieceGroupMaster(initialPieceGroupMaster.pieceGroupShape, (Rotation)i, initialPieceGroupMaster.validRotations, initialPieceGroupMaster.pieceColor, rotatedMatrix));
                validRotations.Add((Rotation)i);
            }
        }
    }
}
