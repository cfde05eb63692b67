using UnityEngine;
using HedgehogTeam.EasyTouch;
using System.Collections.Generic;
using System;

/// <summary>
/// Reports every collider under a tap on the target layer, not just the first, so callers can find
/// objects hidden behind others.
/// </summary>
public class EasyTouchRaycastChecker : MonoBehaviour
{
    public Action<List<GameObject>> onTouched;
    private int _targetLayerMask;
    private float _minDepth = -40f;
    private float _maxDepth = 40f;

    //this functions will be useful if you hit an object, and you are looking for a component in the this objects
    //also the first hit may not be what you're looking for but what you are looking for is behind it
    private void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so taps are reported even while the object
        // is inactive.
        EasyTouch.On_SimpleTap += OnSimpleTap;
    }

    private void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= OnSimpleTap;
    }

    public void Destroy()
    {
        EasyTouch.On_SimpleTap -= OnSimpleTap;
        onTouched = null;
        // Unsubscribing here as well makes the later OnDestroy removal harmless; removing an
        // absent handler does nothing.
        Destroy(gameObject);
    }

    /// <summary>
    /// Takes a layer mask, not a layer index; the default mask of 0 matches no layer.
    /// </summary>
    public void SetTargetLayer(int targetLayerMask)
    {
        _targetLayerMask = targetLayerMask;
    }

    public void SetMinDepth(float minDepth)
    {
        _minDepth = minDepth;
    }

    public void SetMaxDepth(float maxDepth)
    {
        _maxDepth = maxDepth;
    }

    public void OnSimpleTap(Gesture gesture)
    {
        // Uses the first touch's world point; the depth range filters colliders by z.
        List<GameObject> hits = GetRaycastedObjects(gesture.GetTouchToWorldPoint(0));
        if (onTouched != null)
        {
            onTouched(hits);
        }
    }

    /// <summary>
    /// Returns an empty list when nothing is hit, so onTouched still fires on a miss.
    /// </summary>
    private List<GameObject> GetRaycastedObjects(Vector2 position)
    {
        Collider2D[] hitColliders = Physics2D.OverlapPointAll(position, _targetLayerMask, _minDepth, _maxDepth);

        List<GameObject> result = new List<GameObject>();
        for (int i = 0; i < hitColliders.Length; i++)
        {
            result.Add(hitColliders[i].gameObject);
        }
        return result;
    }
}
