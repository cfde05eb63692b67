/*
 * Generic pair of two values, whose private fields are marked so Unity's serializer includes both;
 * the properties simply read and write them.
 */
using System;
using UnityEngine;

[Serializable]
public class CustomPair<TFirst, TSecond>
{
    [SerializeField]
    private TFirst _first;
    [SerializeField]
    private TSecond _second;

    public TFirst First
    {
        get { return _first; }
        set { _first = value; }
    }

    public TSecond Second
    {
        get { return _second; }
        set { _second = value; }
    }

    public CustomPair(TFirst first, TSecond second)
    {
        _first = first;
        _second = second;
    }
}
