/*
 * Editor context-menu helper that loads local levels, initialises gameplay and loads a level, in
 * that order.
 */
using UnityEngine;


public class Test_LevelLoader : MonoBehaviour
{
    
    [ContextMenu("Load first level")]
    public void LoadFirstLevel()
    {
        LevelManager.Instance.LoadLocalLevels();
        GameplayManager.instance.Initialize();
        GameplayManager.instance.LoadLevel();
    }
}
