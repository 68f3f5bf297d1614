// Stand-in for KeePassLib (not served on NuGet), written for this project: the collections of groups, entries, fields.
using System.Collections;
using KeePassLib.Security;

namespace KeePassLib.Collections
{
    /// <summary>An ordered list of groups or entries.</summary>
    public sealed class PwObjectList<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> _items = [];

        public uint UCount => (uint)_items.Count;

        public void Add(T item) => _items.Add(item ?? throw new ArgumentNullException(nameof(item)));

        public void Insert(uint index, T item) => _items.Insert((int)index, item ?? throw new ArgumentNullException(nameof(item)));

        public bool Remove(T item) => _items.Remove(item);

        public T GetAt(uint index) => _items[(int)index];

        public int IndexOf(T item) => _items.IndexOf(item);

        public void RemoveAt(uint index) => _items.RemoveAt((int)index);

        public void Clear() => _items.Clear();

        public List<T> CloneShallowToList() => [.. _items];

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Named values kept in ordinal key order; the base of the three dictionaries below.</summary>
    public abstract class KeyedValues<TValue, TSelf> : IEnumerable<KeyValuePair<string, TValue>>
        where TValue : class where TSelf : KeyedValues<TValue, TSelf>, new()
    {
        private protected readonly SortedDictionary<string, TValue> Items = new(StringComparer.Ordinal);

        public uint UCount => (uint)Items.Count;

        public TValue? Get(string key) => Items.GetValueOrDefault(key ?? throw new ArgumentNullException(nameof(key)));

        public void Set(string key, TValue value)
        {
            ArgumentNullException.ThrowIfNull(key);
            Items[key] = value ?? throw new ArgumentNullException(nameof(value));
        }

        public bool Remove(string key) => Items.Remove(key ?? throw new ArgumentNullException(nameof(key)));

        public bool Exists(string key) => Items.ContainsKey(key ?? throw new ArgumentNullException(nameof(key)));

        public void Clear() => Items.Clear();

        public IEnumerable<string> GetKeys() => [.. Items.Keys];

        public TSelf CloneDeep()
        {
            var copy = new TSelf();
            foreach (var (k, v) in Items) copy.Items[k] = v; // the values are immutable
            return copy;
        }

        public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ProtectedStringDictionary : KeyedValues<ProtectedString, ProtectedStringDictionary>
    {
        /// <summary>The field's text, or an empty string when the field is absent.</summary>
        public string ReadSafe(string key) => Get(key)?.ReadString() ?? "";
    }

    public sealed class ProtectedBinaryDictionary : KeyedValues<ProtectedBinary, ProtectedBinaryDictionary> { }

    public sealed class StringDictionaryEx : KeyedValues<string, StringDictionaryEx>
    {
        public int Count => Items.Count;
    }
}

namespace KeePassLib.Security
{
    /// <summary>An immutable string that is marked for protection in the file.</summary>
    public sealed class ProtectedString
    {
        public static ProtectedString Empty { get; } = new(false, "");
        /// <summary>
        /// The text stays a plain string in memory whatever IsProtected says, while KeePassLib
        /// keeps a protected string's value encrypted in process memory and decrypts it on each
        /// read.
        /// </summary>
        private readonly string _value;

        public ProtectedString(bool enableProtection, string value)
        {
            IsProtected = enableProtection;
            _value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public bool IsProtected { get; }

        public int Length => _value.Length;

        public bool IsEmpty => _value.Length == 0;

        public string ReadString() => _value;

        public ProtectedString WithProtection(bool enableProtection) =>
            enableProtection == IsProtected ? this : new ProtectedString(enableProtection, _value);
    }

    /// <summary>Immutable bytes that are marked for protection in the file.</summary>
    public sealed class ProtectedBinary
    {
        /// <summary>
        /// The bytes are kept as a plain copy, not encrypted in memory as KeePassLib does for
        /// protected binaries, though the constructor and ReadData still clone them so callers
        /// cannot change the stored data.
        /// </summary>
        private readonly byte[] _data;

        public ProtectedBinary() : this(false, []) { }

        public ProtectedBinary(bool enableProtection, byte[] data)
        {
            IsProtected = enableProtection;
            _data = (byte[])(data ?? throw new ArgumentNullException(nameof(data))).Clone();
        }

        public bool IsProtected { get; }

        public uint Length => (uint)_data.Length;

        public byte[] ReadData() => (byte[])_data.Clone();

        internal ReadOnlySpan<byte> Span => _data;
    }
}
