using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The starting layouts of the board: levels[gridType - 1] lists the regular pieces a tournament of
/// that grid type starts with.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public static LevelManager Instance;

    [Header("Set in editor")]
    public TextAsset levelsJson;

    public List<List<GridRegularPieceBasicInfo>> levels = new List<List<GridRegularPieceBasicInfo>>();

    private void Awake()
    {
        Instance = this;
        LoadLocalLevels();
    }

    public void LoadLocalLevels()
    {
        if (levelsJson == null)
        {
            Debug.LogError("LevelManager: no levels json set");
            return;
        }

        levels = JsonSerializerUtil.DeserializeObject<List<List<GridRegularPieceBasicInfo>>>(levelsJson.text);
        Debug.Log("LevelManager: " + levels.Count + " levels loaded");
    }
}
