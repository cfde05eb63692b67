using System.Collections.Generic;

/// <summary>
/// Elements drawn at random, each as likely as its share of the total weight.
/// </summary>
public class WeightedList<T>
{
    private List<WeightedElement<T>> _elements = new List<WeightedElement<T>>();

    public void Add(T element, float weight)
    {
        _elements.Add(new WeightedElement<T>(element, weight));
    }

    /// <summary>
    /// Removes the first entry of the element; false when it is not in the list.
    /// </summary>
    public bool Remove(T element)
    {
        int index = _elements.FindIndex(x => EqualityComparer<T>.Default.Equals(x.element, element));
        if (index < 0)
        {
            return false;
        }

        _elements.RemoveAt(index);
        return true;
    }

    public void Clear()
    {
        _elements.Clear();
    }

    public WeightedList<T> Clone()
    {
        WeightedList<T> clone = new WeightedList<T>();
        foreach (WeightedElement<T> weightedElement in _elements)
        {
            clone.Add(weightedElement.element, weightedElement.weight);
        }
        return clone;
    }

    /// <summary>
    /// Gives the default value when the list is empty; with no positive weight every element is
    /// equally likely.
    /// </summary>
    public T GetRandomElement()
    {
        if (_elements.Count == 0)
        {
            return default(T);
        }

        float totalWeight = 0;
        foreach (WeightedElement<T> weightedElement in _elements)
        {
            if (weightedElement.weight > 0)
            {
                totalWeight += weightedElement.weight;
            }
        }

        if (totalWeight <= 0)
        {
            return _elements[RandomGenerator.Random(0, _elements.Count)].element;
        }

        float randomWeight = RandomGenerator.Random(0f, totalWeight);
        WeightedElement<T> lastPositive = null;
        foreach (WeightedElement<T> weightedElement in _elements)
        {
            if (weightedElement.weight <= 0)
            {
                continue;
            }

            if (randomWeight < weightedElement.weight)
            {
                return weightedElement.element;
            }

            randomWeight -= weightedElement.weight;
            lastPositive = weightedElement;
        }

        // Rounding can leave a remainder past the last weight.
        return lastPositive.element;
    }

    public override string ToString()
    {
        List<string> entries = new List<string>();
        foreach (WeightedElement<T> weightedElement in _elements)
        {
            entries.Add(weightedElement.element + ": " + weightedElement.weight);
        }
        return "[" + string.Join(", ", entries) + "]";
    }
}
