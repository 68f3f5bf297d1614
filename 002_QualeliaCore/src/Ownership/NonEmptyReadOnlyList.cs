namespace Qualelia.Core.Ownership;

/// <summary>A read-only list that holds at least one item.</summary>
public sealed class NonEmptyReadOnlyList<T> : IReadOnlyList<T>
{
    private readonly IReadOnlyList<T> _items;

    public NonEmptyReadOnlyList(IReadOnlyList<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);
        if (items.Count == 0)
        {
            throw new ArgumentException("the list needs at least one item", nameof(items));
        }

        _items = items;
    }

    public T this[int index] => _items[index];

    public int Count => _items.Count;

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
