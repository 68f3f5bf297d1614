/*
 * A read-only list that is never empty: the constructor refuses an empty one, so a reader can
 * take the first item without checking.
 */
using System.Collections;

namespace Qualelia.Core;

/// <summary>A read-only list holding at least one item.</summary>
public sealed class NonEmptyReadOnlyList<T> : IReadOnlyList<T>
{
    private readonly T[] _items;

    public NonEmptyReadOnlyList(IEnumerable<T> items)
    {
        _items = [.. items];
        if (_items.Length == 0)
            throw new ArgumentException("the list needs at least one item", nameof(items));
    }

    public T this[int index] => _items[index];

    public int Count => _items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
}
