/*
 * Backups of the vault file, kept in a folder beside it: taking one (skipped while the newest is
 * recent), listing them with what each holds (read with the vault's own key, where it opens them),
 * and restoring one over the file, which first keeps the file's current state as a backup of its
 * own and then reloads the open vault from what was restored.
 */
using System.Globalization;
using System.Security.Cryptography;

namespace Qualelia.Core;

public sealed partial class Vault
{
    /// <summary>Copies the vault's file among its backups, unless the newest backup is younger than <paramref name="minimumAge"/>.</summary>
    /// <exception cref="VaultBackupException">The copy could not be made.</exception>
    public VaultBackupOutcome Backup(TimeSpan minimumAge, out VaultBackup? taken)
    {
        _ = Live;
        taken = null;
        if (Backups().FirstOrDefault() is { } newest && DateTimeOffset.UtcNow - newest.TakenAt < minimumAge)
            return VaultBackupOutcome.SkippedRecent;
        try
        {
            taken = KeepCopy(Path);
            return VaultBackupOutcome.Written;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            throw new VaultBackupException($"The vault's backup could not be written: {exception.Message}", exception);
        }
    }

    /// <summary>The backups beside the vault, newest first, each with what it holds where this vault's key opens it.</summary>
    public IReadOnlyList<VaultBackupSummary> ReadBackups()
    {
        var replaces = VaultFiles.Facts(Path) ?? new VaultFileFacts(Path, 0, DateTimeOffset.MinValue);
        var summaries = new List<VaultBackupSummary>();
        foreach (var backup in Backups())
        {
            var bytes = Array.Empty<byte>();
            try
            {
                bytes = File.ReadAllBytes(backup.Path);
                var db = Load(bytes, backup.Path, Live.MasterKey);
                var entries = db.RootGroup.GetEntries(true).Where(entry => !IsTrashIn(db, entry.ParentGroup!)).ToList();
                var projects = entries.SelectMany(entry => entry.Tags)
                    .Where(tag => tag.StartsWith(ProjectTagPrefix, StringComparison.Ordinal))
                    .Select(tag => tag[ProjectTagPrefix.Length..].Split(':')[0]).Distinct(StringComparer.Ordinal).Count();
                summaries.Add(new VaultBackupSummary(Path, backup, entries.Count, (int)db.RootGroup.GetGroups(true).UCount,
                    projects, replaces, SHA256.HashData(bytes)));
            }
            catch (VaultException)
            {
                // A backup under another key (kept before the access changed) is listed all the same,
                // what it holds unknown: restoring it asks for its own password.
                summaries.Add(new VaultBackupSummary(Path, backup, null, null, null, replaces, SHA256.HashData(bytes)));
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A backup that cannot be read is not offered.
            }
        }
        return summaries;
    }

    /// <summary>Writes <paramref name="backup"/> over the vault's file and reloads the open vault from it.</summary>
    /// <exception cref="VaultRestoreException">The backup or the file changed since they were listed, or the write failed.</exception>
    public VaultRestoreReport RestoreBackup(VaultBackupSummary backup)
    {
        ArgumentNullException.ThrowIfNull(backup);
        _ = Live;
        var bytes = File.Exists(backup.Backup.Path) ? File.ReadAllBytes(backup.Backup.Path) : [];
        if (!SHA256.HashData(bytes).AsSpan().SequenceEqual(backup.Digest))
            throw new VaultRestoreException($"The backup '{backup.Backup.Path}' changed or is gone since it was listed.");
        if (VaultFiles.Facts(Path) is not { } now || now.Length != backup.Replaces.Length || now.ModifiedAt != backup.Replaces.ModifiedAt)
            throw new VaultRestoreException("The vault's file changed since its backups were listed; list them again.");
        try
        {
            var current = File.ReadAllBytes(Path);
            var digest = SHA256.HashData(current);
            var already = Backups().FirstOrDefault(kept => SHA256.HashData(File.ReadAllBytes(kept.Path)).AsSpan().SequenceEqual(digest));
            var preserved = already ?? KeepCopy(Path);
            var db = Load(bytes, Path, Live.MasterKey);
            var temp = Path + "." + Guid.NewGuid().ToString("N")[..8] + ".tmp";
            using (var file = HomeFiles.CreateNew(temp))
                file.Write(bytes);
            using (_file.EnterScope())
            {
                File.Move(temp, Path, true);
                _fileDigest = SHA256.HashData(bytes);
            }
            _db.Close();
            _db = db;
            _pending = false;
            _backedUp.Clear();
            _failed = false;
            return new VaultRestoreReport(backup.Backup, preserved, already ?? preserved);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            throw new VaultRestoreException($"The backup could not be restored: {exception.Message}", exception);
        }
    }

    /// <summary>The backups beside the vault, newest first.</summary>
    private IEnumerable<VaultBackup> Backups()
    {
        if (!Directory.Exists(BackupFolder)) return [];
        var stem = System.IO.Path.GetFileNameWithoutExtension(Path) + "-";
        return Directory.EnumerateFiles(BackupFolder, "*.kdbx")
            .Select(path => (path, name: System.IO.Path.GetFileNameWithoutExtension(path)))
            .Where(file => file.name.StartsWith(stem, StringComparison.Ordinal))
            .Select(file => DateTimeOffset.TryParseExact(file.name[stem.Length..], "yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var at) ? new VaultBackup(file.path, at) : null)
            .OfType<VaultBackup>()
            .OrderByDescending(backup => backup.TakenAt)
            .ToList();
    }

    private static bool IsTrashIn(KeePassLib.PwDatabase db, KeePassLib.PwGroup group)
    {
        for (var at = group; at is not null; at = at.ParentGroup)
            if (at.Uuid.Equals(db.RecycleBinUuid) && !db.RecycleBinUuid.Equals(KeePassLib.PwUuid.Zero)) return true;
        return false;
    }
}
