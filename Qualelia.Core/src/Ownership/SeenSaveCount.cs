// The last Save count (the .kdbx4 Meta HeaderHash) this Qualelia install saw the vault at, stored per Vault UUID — the Staleness baseline the Save writer starts from, and what makes a KeePassXC Save to a 4.x vault detectable, since it does not disturb the UUID.

namespace Qualelia.Core.Ownership;

using System.Globalization;
using Qualelia.Core.Audit;

/// <summary>
/// Keeps one vault's save-count baseline, read from its file in the home folder. Read loads it,
/// IsOlder compares an opened count against it and rewrites the file, and Remember writes a count
/// without comparing; all writes go through Write.
/// </summary>
internal sealed class SeenSaveCount
{
    private readonly string _path;

    private SeenSaveCount(string path, long? count)
    {
        this._path = path;
        this.Count = count;
    }

    internal long? Count { get; }

    internal static SeenSaveCount Read(string home, VaultIdentity vault)
    {
        var path = QualeliaHome.SaveCountPath(home, vault);
        try
        {
            // Trim removes the trailing newline that Write adds. NumberStyles.None rejects signs,
            // so text such as "-5", an empty file or any other unparsable content gives a null
            // baseline rather than failing.
            return new SeenSaveCount(path, long.TryParse(File.ReadAllText(path).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var count) ? count : null);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new SeenSaveCount(path, null);
        }
    }

    // True when the opened count is behind this baseline; whenever the opened count differs, the baseline rolls to it.
    internal bool IsOlder(long? opened)
    {
        // A null opened count never reports staleness and leaves the file untouched; an equal
        // count skips the write.
        if (opened is not { } count || count == this.Count)
        {
            return false;
        }
        Write(this._path, count);
        // With a null baseline, count < null is false, so a first sighting is recorded without
        // being flagged.
        return count < this.Count;
    }

    internal static void Remember(string home, VaultIdentity vault, long? count)
    {
        // A null count writes nothing, so the earlier baseline stays.
        if (count is { } value)
        {
            Write(QualeliaHome.SaveCountPath(home, vault), value);
        }
    }

    private static void Write(string path, long count)
    {
        try
        {
            HomeFiles.Replace(path, System.Text.Encoding.UTF8.GetBytes(count.ToString(CultureInfo.InvariantCulture) + "\n"));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The home went away; the staleness baseline isn't worth the open failing over it.
        }
    }
}
