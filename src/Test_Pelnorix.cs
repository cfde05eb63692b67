/*
 * Editor test harness for grid setups. Context-menu commands can load a level, log a serialized
 * dictionary, fill the real grid with a fixed pattern and spawn prefixed piece groups, or build a
 * separate FakeGridSlot model drawn with one sprite per cell. Once that model exists, Update
 * recolours the sprites every frame. The helper methods find empty fake slots where an obstacle
 * would not complete a full row or column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;


public class Test_Pelnorix : MonoBehaviour
{
    public int levelIndexToLoad;
    public List<PieceGroupMaster> pieceGroupMasterList;

    public List<SpriteRenderer> gridSprites;
    public SpriteRenderer spriteGO;
    private List<FakeGridSlot> _mapStatus;
    private List<FakeGridSlot> _obstaclesPlaced;
    private FakeGridSlot _currentSlot;
    private int _options;
    private float time;
    
    
    [ContextMenu("LoadLevel")]
    public void LoadLevel()
    {
        GameplayManager.instance.Initialize();
        GameplayManager.instance.LoadLevel();
    }

    [ContextMenu("DebugBoolDictionary")]
    public void DebugBoolDictionary()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("test1", false);
        Debug.Log(JsonSerializerUtil.SerializeObject(dic));
    }

    [ContextMenu("SetPrefixedGridAndSpawnPieces")]
    public void SetPrefixedGridAndSpawnPieces()
    {
        GameplayManager.instance.ResetAndClearGrid();
        for (int row = 0; row < Constants.GRID_SIZE; row++)
        {
            for (int column = 0; column < Constants.GRID_SIZE; column++)
            {
                // Fills every cell except the diagonal, cell (8,9) and row 9 from column 6 onward,
                // leaving a fixed pattern of gaps before the piece groups are spawned.
                if ( row != column && !(row == 8 && column == 9) && !(row == 9 && column >= 6))
                {
                    GameplayManager.instance.CreateRegularPieceAtGridSlot(
                        PieceColor.Purple,
                        GameplayManager.instance.GetGridSlot(row, column)
                    );
                }
            }
        }

        PieceGroupManager.instance.SpawnPrefixedPieceGroupBehaviours(pieceGroupMasterList, true, false, null);
    }
    
    private void Update()
    {
        // There is nothing to draw until SetInitialTestGrid has built the model.
        if (_mapStatus == null)
        {
            return;
        }

        FakeGridSlot auxFakeGridSlot;
        for (int i = 0; i < Constants.GRID_SIZE; i++)
        {
            for (var j = 0; j < Constants.GRID_SIZE; j++)
            {
                auxFakeGridSlot = _mapStatus.Find(x => x.row == i && x.column == j);
                // Sprites are stored row by row, so cell (i, j) is at index i * GRID_SIZE + j;
                // placed obstacles show yellow, filled cells red and empty ones white.
                gridSprites[i*Constants.GRID_SIZE + j].color = _obstaclesPlaced.Exists(x => x.IsSame(auxFakeGridSlot)) ? Color.yellow :
                    (auxFakeGridSlot.hasRegularPiece ? Color.red : Color.white);
            }
        }
    }

    private void OnGUI()
    {
        GUI.Label( new Rect( 0.1f * Screen.width,0.8f * Screen.height, 0.8f * Screen.width, 0.35f * Screen.height), "Options: " + _options);
    }

    [ContextMenu("SetInitialTestGrid")]
    public void SetInitialTestGrid()
    {
        _mapStatus = new List<FakeGridSlot>();
        _obstaclesPlaced = new List<FakeGridSlot>();
        _currentSlot = new FakeGridSlot{row = -1, column = -1};
        _options = 0;

        bool hasRegularPiece = false;
        for (int i = 0; i < Constants.GRID_SIZE; i++)
        {
            for (int j = 0; j < Constants.GRID_SIZE; j++)
            {
                // Uses the same pattern as the real grid test but leaves all of row 9 empty; only
                // filled cells are blastable.
                hasRegularPiece = (i != j) && !(i == 8 && j == 9) && !(i == 9);
                _mapStatus.Add(new FakeGridSlot{row = i, column = j, hasRegularPiece = hasRegularPiece, isBlastable = hasRegularPiece});
            }
        }

        gridSprites = new List<SpriteRenderer>();
        for (var i = 0; i < Constants.GRID_SIZE; i++)
        {
            for (var j = 0; j < Constants.GRID_SIZE; j++)
            {
                var go = Instantiate(spriteGO.gameObject);
                // The offset of 5 centres the sprite grid near the origin, one world unit per
                // cell.
                go.transform.position = new Vector3(j-5, i-5, 0);
                go.SetActive(true);
                go.name = "("+i+", "+ j+")";
                gridSprites.Add(go.GetComponent<SpriteRenderer>());
            }
        }
    }

    /// <summary>
    /// Keeps empty slots, then drops any where an obstacle would finish a row or column.
    /// </summary>
    public List<FakeGridSlot> GetAvailableFakeGridSlotsNotBlastable(List<FakeGridSlot> fakeGridSlots)
    {
        List<FakeGridSlot> availableSlots = new List<FakeGridSlot>();
        foreach (var slot in fakeGridSlots)
        {
            if (!slot.hasRegularPiece)
            {
                availableSlots.Add(slot);
            }
        }

        List<FakeGridSlot> toReturn = new List<FakeGridSlot>();

        foreach (var slot in availableSlots)
        {
            if(!WouldObstacleCauseABlast(slot, fakeGridSlots))
            {
                toReturn.Add(slot);
            }
        }

        return toReturn;
    }

    public bool WouldObstacleCauseABlast(FakeGridSlot fakeGridSlot, List<FakeGridSlot> mapStatus)
    {
        bool lineBlastable = true;
        bool columnBlastable = true;

        FakeGridSlot auxSlot;
        // The grid side is the square root of the slot count, truncated: 100 slots give 10.
        for (int i = 0; i < (int)Math.Sqrt(mapStatus.Count); i++)
        {
            auxSlot = mapStatus.Find(x => x.row == i && x.column == fakeGridSlot.column);
            if (!auxSlot.IsSame(fakeGridSlot))
            {
                // The slot being tested is skipped, since it is where the obstacle would go.
                columnBlastable = columnBlastable && auxSlot.isBlastable;
            }
        }

        for (int i = 0; i < (int)Math.Sqrt(mapStatus.Count); i++)
        {
            auxSlot = mapStatus.Find(x => x.row == fakeGridSlot.row && x.column == i);
            if (!auxSlot.IsSame(fakeGridSlot))
            {
                lineBlastable = lineBlastable && auxSlot.isBlastable;
            }
        }

        // In the initial test grid, slot (0,0) returns true: the rest of row 0 is filled, even
        // though column 0 is not because row 9 is empty.
        return lineBlastable || columnBlastable;
    }
}
