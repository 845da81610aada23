/*
 * A read-only list of exactly one element: index 0 returns the item, any other index throws, and
 * enumeration yields it once.
 */
using System.Collections;

namespace SolsaRen.Core;

/// <summary>Eine unveränderliche Liste aus genau einem Element.</summary>
public sealed class SingleItemList<T>(T item) : IReadOnlyList<T>
{
    public int Count => 1;

    public T this[int index] => index == 0 ? item : throw new ArgumentOutOfRangeException(nameof(index));

    public IEnumerator<T> GetEnumerator()
    {
        yield return item;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
