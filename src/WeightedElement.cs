/*
 * Serializable value with a float weight; the parameterless constructor leaves both fields at
 * their defaults.
 */
using System;

[Serializable]
public class WeightedElement<T>
{
    public T element;
    public float weight;

    public WeightedElement()
    {
    }

    public WeightedElement(T element, float weight)
    {
        this.element = element;
        this.weight = weight;
    }
}
