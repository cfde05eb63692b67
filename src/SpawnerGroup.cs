using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the spawned shapes appear and where they slide to: entry i of both lists belongs to the
/// same shape slot.
/// </summary>
public class SpawnerGroup : MonoBehaviour
{
    [Header("Set in editor")]
    public List<Transform> spawnerInitialTransformList;
    public List<Transform> spawnerFinalTransformList;
}
