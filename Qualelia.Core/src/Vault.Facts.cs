/*
 * Read-only views over all entries for the env engine and the recommendations: the env snapshot
 * (every entry's name, tags and values at one moment), password health facts, and how often each
 * username is used.
 */
using System.Security.Cryptography;
using System.Text;
using KeePassLib;
using Qualelia.Core.Recommendations;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>A per-process key, so password digests compare within this process and mean nothing outside it.</summary>
    private static readonly byte[] _digestKey = RandomNumberGenerator.GetBytes(32);

    /// <summary>Every entry outside the recycle bin, with its tags, values and fields, at one moment.</summary>
    public EnvSnapshot ReadEnvSnapshot() => new(
    [
        .. AllEntries(false).Select(entry => new EnvSnapshotEntry(NameOf(entry), [.. entry.Tags],
            entry.Strings.ToDictionary(pair => pair.Key, pair => pair.Value.ReadString(), StringComparer.Ordinal),
            CustomFields(entry), entry.Expires ? Utc(entry.ExpiryTime) : null)),
    ]);

    /// <summary>Each item's password strength and a digest to find reuse, outside the recycle bin and qualelia's own records.</summary>
    internal IEnumerable<EntryPasswordHealth> ReadPasswordHealth() =>
    [
        .. Items().Select(entry =>
        {
            var password = entry.Strings.ReadSafe(PwDefs.PasswordField);
            return new EntryPasswordHealth(NameOf(entry), entry.Uuid.ToHexString(),
                password.Length == 0 ? null : Bits(password),
                password.Length == 0 ? null : Convert.ToHexStringLower(HMACSHA256.HashData(_digestKey, Encoding.UTF8.GetBytes(password))),
                entry.Expires ? Utc(entry.ExpiryTime) : null, IsExcluded(entry));
        }),
    ];

    /// <summary>How many items use each username.</summary>
    public Dictionary<string, int> ReadUsernameUses() =>
        Items().Select(entry => entry.Strings.ReadSafe(PwDefs.UserNameField)).Where(name => name.Length > 0)
            .GroupBy(name => name, StringComparer.Ordinal).ToDictionary(group => group.Key, group => group.Count(), StringComparer.Ordinal);

    /// <summary>Items a person keeps: outside the recycle bin and qualelia's own records.</summary>
    private IEnumerable<PwEntry> Items() =>
        AllEntries(false).Where(entry => !ReservedGroups.IsReserved(GroupPathOf(entry.ParentGroup!)));

    /// <summary>Whether the item is kept out of reports (KeePassXC's "exclude from reports").</summary>
    private static bool IsExcluded(PwEntry entry) => entry.CustomData.Get("KnownBad") == "true";

    /// <summary>A password's strength in bits: its length times the bits of the character classes it draws from.</summary>
    private static uint Bits(string password)
    {
        var pool = (password.Any(char.IsAsciiLetterLower) ? 26 : 0) + (password.Any(char.IsAsciiLetterUpper) ? 26 : 0)
                   + (password.Any(char.IsAsciiDigit) ? 10 : 0)
                   + (password.Any(c => c < 128 && !char.IsAsciiLetterOrDigit(c)) ? 33 : 0)
                   + (password.Any(c => c >= 128) ? 100 : 0);
        return (uint)Math.Floor(password.Length * Math.Log2(Math.Max(pool, 2)));
    }
}
