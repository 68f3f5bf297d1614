/*
 * How an item is addressed between an agent and a session: by its handle (the entry's id, 32 hex
 * digits), which survives a rename, or by its path ("group/title") where it has no id yet.
 */
namespace Qualelia.Core;

/// <summary>Item addresses.</summary>
public static class EntryHandle
{
    /// <summary>The handle of <paramref name="name"/>: its id where known, otherwise its path.</summary>
    public static string For(EntryName name)
    {
        ArgumentNullException.ThrowIfNull(name);
        return name.Uuid is { Length: 32 } uuid ? uuid.ToLowerInvariant()
            : name.GroupPath.Length > 0 ? name.GroupPath + "/" + name.Title : name.Title;
    }

    /// <summary>What kind of address <paramref name="address"/> is.</summary>
    public static EntryAddressKind Classify(string address)
    {
        if (string.IsNullOrWhiteSpace(address) || address.Any(char.IsControl) || address.EndsWith('/'))
        {
            return EntryAddressKind.Invalid;
        }

        return address.Length == 32 && address.All(char.IsAsciiHexDigit) ? EntryAddressKind.Handle : EntryAddressKind.Path;
    }
}
