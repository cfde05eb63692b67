/*
 * Scene singleton that clones the piece prefab. InstantiatePiecePrefab parents each clone and
 * keeps the prefab's local transform rather than its world position.
 */
using UnityEngine;

public class PieceCreationManager : MonoBehaviour
{
    #region Global Instance

    public static PieceCreationManager instance;

    #endregion Global Instance

    #region Manager Methods

    private void Awake()
    {
        instance = this;
    }

    #endregion Manager Methods

    #region Pool Logic

    public GameObject piecePrefab;

    public GameObject InstantiatePiecePrefab(Transform parent)
    {
        return GameObject.Instantiate(piecePrefab, parent, false);
    }

    #endregion Pool Logic
}
