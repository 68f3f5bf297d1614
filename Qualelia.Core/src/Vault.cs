/*
 * The open vault: one KDBX file read into KeePassLib's model, edited in memory and written back
 * whole. This part holds creating and opening, saving (a file another program changed since it
 * was read is never written over: Save throws VaultChangedOnDiskException and the caller merges),
 * the save state, checkpoints, and what a save left behind (KeePassLib's stand-in writes KDBX 4
 * only; a KDBX 3.1 file it read is saved as 4, which nothing here reports yet). Entries, fields,
 * records, facts and merging live in the other Vault.*.cs parts.
 */
using System.Security.Cryptography;
using System.Text;
using KeePassLib;
using KeePassLib.Keys;
using KeePassLib.Serialization;
using Qualelia.Core.HardwareKeys;
using Qualelia.Core.Internal;
using Qualelia.Core.Ownership;

namespace Qualelia.Core;

/// <summary>An unlocked vault file.</summary>
public sealed partial class Vault : IDisposable
{
    private PwDatabase _db;
    private byte[]? _fileDigest;
    // Held while a save or a restore replaces the file and remembers it, and while SaveState compares the two, so neither is read half done.
    private readonly Lock _file = new();
    private bool _pending;
    private bool _failed;
    private bool _unflushed;
    private bool _disposed;
    private DateTimeOffset? _savedAt;
    private VaultLeftBehind? _leftBehind;

    private Vault(PwDatabase db, string path, HardwareKey? hardwareKey, byte[]? fileDigest)
    {
        _db = db;
        Path = path;
        HardwareKey = hardwareKey;
        _fileDigest = fileDigest;
    }

    /// <summary>The vault file's full path.</summary>
    public string Path { get; }

    /// <summary>The hardware key that is one of the vault's key parts, if any.</summary>
    public HardwareKey? HardwareKey { get; private set; }

    /// <summary>Runs before every save, and may write records into the vault; its result says whether it wrote any.</summary>
    public Func<Vault, bool>? BeforeEachSave { get; set; }

    /// <summary>Whether removing an entry moves it to the recycle bin rather than deleting it.</summary>
    public bool RecyclesDeletedEntries => Live.RecycleBinEnabled;

    /// <summary>The key derivation the vault is written with.</summary>
    public VaultKeyDerivation KeyDerivation => KeePassInterop.DerivationOf(Live.KdfParameters);

    private PwDatabase Live
    {
        get
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return _db;
        }
    }

    /// <summary>A new vault at <paramref name="path"/>, not yet saved, under qualelia's key derivation.</summary>
    public static Vault CreateWith(VaultClaim claim, string path, ReadOnlySpan<char> password, string? keyfilePath,
        HardwareKey? hardwareKey)
    {
        ArgumentNullException.ThrowIfNull(claim);
        claim.CheckHolds(path, nameof(claim));
        var full = System.IO.Path.GetFullPath(path);
        var utf8 = Utf8(password);
        CompositeKey key;
        try
        {
            key = KeePassInterop.Key(utf8, keyfilePath, null, hardwareKey);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(utf8);
        }
        var db = new PwDatabase();
        db.New(IOConnectionInfo.FromPath(full), key);
        db.KdfParameters = KeePassInterop.KdfOf(VaultKeyDerivation.Qualelias);
        db.RecycleBinEnabled = true;
        return new Vault(db, full, hardwareKey, null) { _pending = true };
    }

    /// <summary>Opens the vault at <paramref name="path"/> with a password and, if given, a keyfile and a hardware key.</summary>
    /// <exception cref="InvalidMasterPasswordException">The key does not open the file.</exception>
    /// <exception cref="VaultException">The file is not a KeePass database, or is damaged.</exception>
    public static Vault Open(string path, ReadOnlySpan<char> password, string? keyfilePath = null, HardwareKey? hardwareKey = null)
    {
        var utf8 = Utf8(password);
        try
        {
            return Open(path, KeePassInterop.Key(utf8, keyfilePath, null, hardwareKey), hardwareKey);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(utf8);
        }
    }

    /// <summary>Opens the vault at <paramref name="path"/> with its key parts.</summary>
    public static Vault Open(string path, VaultKeyParts key, HardwareKey? hardwareKey = null)
    {
        ArgumentNullException.ThrowIfNull(key);
        if (key.HardwareKeySlot is { } slot && hardwareKey?.Slot != slot)
            throw new HardwareKeyException(HardwareKeyFailure.NotFound, $"This vault needs the hardware key in slot {slot}.");
        return Open(path, KeePassInterop.Key(key.Password, key.KeyfilePath, key.Keyfile, hardwareKey), hardwareKey);
    }

    private static Vault Open(string path, CompositeKey key, HardwareKey? hardwareKey)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        var full = System.IO.Path.GetFullPath(path);
        var bytes = File.ReadAllBytes(full);
        var db = Load(bytes, full, key);
        return new Vault(db, full, hardwareKey, SHA256.HashData(bytes));
    }

    /// <summary>A database read from a file's bytes.</summary>
    private static PwDatabase Load(byte[] bytes, string path, CompositeKey key)
    {
        var db = new PwDatabase { MasterKey = key, IOConnectionInfo = IOConnectionInfo.FromPath(path) };
        try
        {
            using var stream = new MemoryStream(bytes, false);
            new KdbxFile(db).Load(stream, KeePassLib.Serialization.KdbxFormat.Default, null);
        }
        catch (InvalidCompositeKeyException exception)
        {
            throw new InvalidMasterPasswordException("The password or key does not open this vault.", exception);
        }
        catch (KdbxFormatException exception)
        {
            throw new VaultException($"'{path}' could not be read: {exception.Message}", exception);
        }
        catch (Exception exception) when (exception is EndOfStreamException or InvalidDataException or FormatException
                                              or System.Xml.XmlException or CryptographicException)
        {
            throw new VaultException($"'{path}' could not be read: {exception.Message}", exception);
        }
        return db;
    }

    /// <summary>
    /// A keyfile that may not be attached to the vault at <paramref name="fullVaultPath"/>, as the
    /// result a credentials change would give; null when the keyfile is acceptable.
    /// </summary>
    public static VaultAccessResult? RefuseAttaching(string fullVaultPath, string fullKeyfilePath)
    {
        var inspection = InspectKeyfile(fullKeyfilePath);
        VaultAccessOutcome? refusal = string.Equals(fullVaultPath, fullKeyfilePath, StringComparison.Ordinal)
            ? VaultAccessOutcome.KeyfileIsThisVault
            : !inspection.Accepted ? VaultAccessOutcome.KeyfileUnusable
            : inspection.IsFragile ? VaultAccessOutcome.KeyfileIsFragile
            : null;
        return refusal is { } outcome
            ? new VaultAccessResult(outcome, new VaultBackup(fullVaultPath, DateTimeOffset.UtcNow), inspection)
            : null;
    }

    /// <summary>What a file would be as a keyfile: a 32-byte key, 64 hex digits, a KeePass XML key file, or any other file (hashed, which breaks when it changes).</summary>
    public static KeyfileInspection InspectKeyfile(string path)
    {
        byte[] bytes;
        try
        {
            if (!File.Exists(path)) return new KeyfileInspection(KeyfileOutcome.Missing, default);
            bytes = File.ReadAllBytes(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new KeyfileInspection(KeyfileOutcome.Unreadable, default);
        }
        if (bytes.Length == 0) return new KeyfileInspection(KeyfileOutcome.Empty, default);
        if (KeePassInterop.IsKdbx(bytes)) return new KeyfileInspection(KeyfileOutcome.IsAVault, default);
        if (bytes.Length == 32) return new KeyfileInspection(KeyfileOutcome.Accepted, KeyfileForm.Binary32);
        if (bytes.Length == 64 && bytes.All(b => Uri.IsHexDigit((char)b)))
            return new KeyfileInspection(KeyfileOutcome.Accepted, KeyfileForm.Hex64);
        var text = Encoding.UTF8.GetString(bytes);
        if (text.Contains("<KeyFile>", StringComparison.Ordinal))
        {
            try
            {
                _ = new KcpKeyFile(path);
                return new KeyfileInspection(KeyfileOutcome.Accepted, KeyfileForm.Xml);
            }
            catch (Exception exception) when (exception is FormatException or IOException)
            {
                return new KeyfileInspection(KeyfileOutcome.XmlUnreadable, KeyfileForm.Xml);
            }
        }
        return new KeyfileInspection(KeyfileOutcome.Accepted, KeyfileForm.HashedFile);
    }

    /// <summary>Writes the vault to its file, unless another program changed the file since it was read.</summary>
    /// <exception cref="VaultChangedOnDiskException">The file changed on disk; nothing was written.</exception>
    public void Save()
    {
        _ = Live;
        if (!SameDigest(VaultFiles.Digest(Path), _fileDigest))
        {
            _pending = true;
            throw new VaultChangedOnDiskException();
        }
        Write();
    }

    private void Write()
    {
        if (BeforeEachSave is { } before && before(this)) _pending = true;
        try
        {
            using var produced = new MemoryStream();
            new KdbxFile(_db).Save(produced, null, KeePassLib.Serialization.KdbxFormat.Default, null);
            var bytes = produced.ToArray();
            var temp = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path)!,
                "." + System.IO.Path.GetFileName(Path) + "." + Guid.NewGuid().ToString("N")[..8] + ".tmp");
            try
            {
                using (var file = HomeFiles.CreateNew(temp))
                {
                    file.Write(bytes);
                    file.Flush(true);
                }
                using (_file.EnterScope())
                {
                    File.Move(temp, Path, true);
                    _fileDigest = SHA256.HashData(bytes);
                }
            }
            finally
            {
                if (File.Exists(temp)) File.Delete(temp);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            _failed = true;
            throw;
        }
        _pending = false;
        _failed = false;
        _backedUp.Clear();
        _savedAt = DateTimeOffset.UtcNow;
    }

    /// <summary>Copies the file at <paramref name="source"/> among this vault's backups.</summary>
    private VaultBackup KeepCopy(string source) => KeepCopy(source, DateTimeOffset.UtcNow);

    /// <summary>Copies the vault file at <paramref name="path"/> among its backups, named for <paramref name="now"/>.</summary>
    public static VaultBackup KeepCopy(string path, DateTimeOffset now)
    {
        var folder = BackupFolderOf(path);
        VaultFiles.CreateDirectory(folder, true);
        var target = System.IO.Path.Combine(folder,
            System.IO.Path.GetFileNameWithoutExtension(path) + "-" + now.ToString("yyyyMMdd-HHmmss-fff", System.Globalization.CultureInfo.InvariantCulture) + ".kdbx");
        File.Copy(path, target, false);
        return new VaultBackup(target, now);
    }

    /// <summary>The folder beside the vault that holds its backups.</summary>
    public string BackupFolder => BackupFolderOf(Path);

    private static string BackupFolderOf(string path) =>
        System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path)!, System.IO.Path.GetFileNameWithoutExtension(path) + ".backups");

    /// <summary>How the open vault stands against its file.</summary>
    public VaultSaveState SaveState()
    {
        _ = Live;
        bool changed;
        try
        {
            using (_file.EnterScope())
                changed = !SameDigest(VaultFiles.Digest(Path), _fileDigest);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new VaultSaveState(VaultSaveStatus.Unreadable, null);
        }
        var status = changed ? _pending ? VaultSaveStatus.Conflict : VaultSaveStatus.ChangedOnDisk
            : _failed ? VaultSaveStatus.Failed
            : _pending ? VaultSaveStatus.Unsaved
            : VaultSaveStatus.Saved;
        return new VaultSaveState(status, VaultFiles.Facts(Path));
    }

    /// <summary>Marks a change made in memory, to be written by the next save.</summary>
    private void Changed() => _pending = true;

    /// <summary>The vault's state now, to return to if what follows is not saved.</summary>
    public VaultCheckpoint Checkpoint() => new(this, KeePassInterop.Take(Live), _pending, _savedAt);

    /// <summary>Returns the vault to <paramref name="checkpoint"/>.</summary>
    public void Restore(VaultCheckpoint checkpoint)
    {
        ArgumentNullException.ThrowIfNull(checkpoint);
        if (!ReferenceEquals(checkpoint.Vault, this))
            throw new ArgumentException("The checkpoint was taken of another vault.", nameof(checkpoint));
        KeePassInterop.Put(Live, checkpoint.Taken);
        // The history taken back may hold none of the revisions kept since.
        _backedUp.Clear();
        _pending = checkpoint.WasPending;
        _savedAt = checkpoint.SavedAt;
    }

    /// <summary>What the last save left out of the file, once; null when nothing.</summary>
    public VaultLeftBehind? TakeLeftBehind()
    {
        var taken = _leftBehind;
        _leftBehind = null;
        return taken;
    }

    /// <summary>Whether a save since the last call could not be confirmed as on disk, once.</summary>
    public bool TakeUnflushedSave()
    {
        var taken = _unflushed;
        _unflushed = false;
        return taken;
    }

    /// <summary>Facts of the vault's file as it is now, or null when it is absent.</summary>
    public VaultFileFacts? FileFacts => VaultFiles.Facts(Path);

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _db.Close();
    }

    private static bool SameDigest(byte[]? a, byte[]? b) =>
        a is null ? b is null : b is not null && CryptographicOperations.FixedTimeEquals(a, b);

    private static byte[] Utf8(ReadOnlySpan<char> text)
    {
        var bytes = new byte[Encoding.UTF8.GetByteCount(text)];
        Encoding.UTF8.GetBytes(text, bytes);
        return bytes;
    }
}
