/*
 * The seam between qualelia and KeePassLib: composite keys from key parts, the KDF parameters a
 * new vault is written with, deep copies of a database's tree for checkpoints, a read of a file's
 * outer header without its key (Probe), and a one-off Argon2 derivation that says which library
 * derives vault keys.
 */
using System.Buffers.Binary;
using System.Text;
using KeePassLib;
using KeePassLib.Collections;
using KeePassLib.Cryptography.Cipher;
using KeePassLib.Cryptography.KeyDerivation;
using KeePassLib.Keys;
using KeePassLib.Serialization;
using Qualelia.Core.HardwareKeys;
using Qualelia.Core.Import;

namespace Qualelia.Core.Internal;

/// <summary>What qualelia asks of KeePassLib beyond its plain object model.</summary>
internal static class KeePassInterop
{
    /// <summary>A database's tree and settings at one moment, restorable any number of times.</summary>
    internal sealed class VaultSnapshot
    {
        internal VaultSnapshot(PwGroup root, PwUuid recycleBin, StringDictionaryEx customData)
        {
            Root = root;
            RecycleBin = recycleBin;
            CustomData = customData;
        }

        internal PwGroup Root { get; }
        internal PwUuid RecycleBin { get; }
        internal StringDictionaryEx CustomData { get; }
    }

    internal static VaultSnapshot Take(PwDatabase db) =>
        new(Clone(db.RootGroup), db.RecycleBinUuid, db.CustomData.CloneDeep());

    internal static void Put(PwDatabase db, VaultSnapshot snapshot)
    {
        db.RootGroup = Clone(snapshot.Root);
        db.RecycleBinUuid = snapshot.RecycleBin;
        db.CustomData = snapshot.CustomData.CloneDeep();
    }

    /// <summary>A deep copy of a group with its subgroups and entries (and their history).</summary>
    internal static PwGroup Clone(PwGroup group)
    {
        var copy = Shell(group);
        foreach (var entry in group.Entries)
        {
            copy.AddEntry(entry.CloneDeep(), true);
        }
        foreach (var child in group.Groups)
            copy.AddGroup(Clone(child), true);
        return copy;
    }

    /// <summary>A copy of a group's own fields, without subgroups or entries.</summary>
    internal static PwGroup Shell(PwGroup group) => new(false, false)
    {
        Uuid = group.Uuid, Name = group.Name, Notes = group.Notes, IconId = group.IconId,
        CustomData = group.CustomData.CloneDeep(), CreationTime = group.CreationTime,
        LastModificationTime = group.LastModificationTime, LastAccessTime = group.LastAccessTime,
        ExpiryTime = group.ExpiryTime, Expires = group.Expires, UsageCount = group.UsageCount,
        LocationChanged = group.LocationChanged,
    };

    /// <summary>The composite key of a password (UTF-8), a keyfile and a hardware key, whichever are given.</summary>
    internal static CompositeKey Key(byte[]? passwordUtf8, string? keyfilePath, byte[]? keyfileBytes, HardwareKey? hardwareKey)
    {
        var key = new CompositeKey();
        if (passwordUtf8 is not null) key.AddUserKey(new KcpPassword(passwordUtf8));
        if (keyfileBytes is not null)
        {
            // Bytes taken when the vault was unlocked win over the file, which may have changed
            // since. KeePassLib reads key files from disk only, so they go through a private
            // temporary copy that is deleted at once.
            var temp = Path.Combine(Path.GetTempPath(), "qualelia-" + Guid.NewGuid().ToString("N") + ".key");
            try
            {
                var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
                if (!OperatingSystem.IsWindows()) options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                using (var file = new FileStream(temp, options)) file.Write(keyfileBytes);
                key.AddUserKey(Keyfile(temp));
            }
            finally
            {
                File.Delete(temp);
            }
        }
        else if (keyfilePath is not null)
        {
            if (!File.Exists(keyfilePath)) throw new VaultException($"The keyfile '{keyfilePath}' is not there.");
            key.AddUserKey(Keyfile(keyfilePath));
        }
        if (hardwareKey is not null) key.AddUserKey(new ChallengeResponseKey(hardwareKey));
        if (key.UserKeyCount == 0) throw new ArgumentException("A vault's key has at least one part.");
        return key;
    }

    private static KcpKeyFile Keyfile(string path)
    {
        try
        {
            return new KcpKeyFile(path);
        }
        catch (Exception exception) when (exception is FormatException or IOException or UnauthorizedAccessException)
        {
            throw new VaultException($"The keyfile '{path}' could not be read: {exception.Message}", exception);
        }
    }

    /// <summary>KeePassLib's parameters for <paramref name="derivation"/>.</summary>
    internal static KdfParameters KdfOf(VaultKeyDerivation derivation)
    {
        if (derivation.Function == KeyDerivationFunction.AesKdf)
        {
            var aes = new KdfParameters(AesKdf.AesKdfUuid);
            aes.SetUInt64(AesKdf.ParamRounds, derivation.Iterations);
            aes.SetByteArray(AesKdf.ParamSeed, System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
            return aes;
        }
        var p = new KdfParameters(derivation.Function == KeyDerivationFunction.Argon2id ? Argon2Kdf.Argon2idUuid : Argon2Kdf.Argon2dUuid);
        p.SetUInt64(Argon2Kdf.ParamIterations, derivation.Iterations);
        p.SetUInt64(Argon2Kdf.ParamMemory, derivation.Memory);
        p.SetUInt32(Argon2Kdf.ParamParallelism, derivation.Parallelism);
        p.SetUInt32(Argon2Kdf.ParamVersion, KdbxFormat.Argon2Version);
        p.SetByteArray(Argon2Kdf.ParamSalt, System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        return p;
    }

    /// <summary>The key derivation KeePassLib's parameters name.</summary>
    internal static VaultKeyDerivation DerivationOf(KdfParameters p)
    {
        var uuid = p.KdfUuid;
        if (uuid.Equals(AesKdf.AesKdfUuid))
            return new VaultKeyDerivation(KeyDerivationFunction.AesKdf, p.GetUInt64(AesKdf.ParamRounds, 0), 0, 0);
        var function = uuid.Equals(Argon2Kdf.Argon2dUuid) ? KeyDerivationFunction.Argon2d
            : uuid.Equals(Argon2Kdf.Argon2idUuid) ? KeyDerivationFunction.Argon2id
            : KeyDerivationFunction.Unknown;
        return new VaultKeyDerivation(function, p.GetUInt64(Argon2Kdf.ParamIterations, 0),
            p.GetUInt64(Argon2Kdf.ParamMemory, 0), p.GetUInt32(Argon2Kdf.ParamParallelism, 0));
    }

    /// <summary>
    /// A file's outer header, read without its key: version, cipher and key derivation. Null, with
    /// <paramref name="why"/> set, when the file is not a KeePass database or cannot be read.
    /// </summary>
    internal static KdbxProbe? Probe(string path, out string? why)
    {
        byte[] head;
        try
        {
            using var file = File.OpenRead(path);
            head = new byte[Math.Min(file.Length, 64 * 1024)];
            file.ReadExactly(head);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            why = exception.Message;
            return null;
        }
        if (!IsKdbx(head))
        {
            why = "the file is not a KeePass database";
            return null;
        }
        var minor = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(8));
        var major = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(10));
        var v4 = major >= 4;
        string cipher = "unknown";
        VaultKeyDerivation? derivation = null;
        try
        {
            for (var at = 12; ;)
            {
                var id = head[at];
                var size = v4 ? BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(at + 1)) : BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(at + 1));
                var data = head.AsSpan(at + (v4 ? 5 : 3), size);
                at += (v4 ? 5 : 3) + size;
                if (id == 0) break;
                if (id == 2 && size == 16) cipher = CipherName(new PwUuid(data.ToArray()));
                if (id == 6 && !v4) derivation = new VaultKeyDerivation(KeyDerivationFunction.AesKdf, BinaryPrimitives.ReadUInt64LittleEndian(data), 0, 0);
                if (id == 11) derivation = DerivationOf(Variants(data));
            }
        }
        catch (Exception exception) when (exception is ArgumentOutOfRangeException or IndexOutOfRangeException)
        {
            why = "the file's header is cut short or damaged";
            return null;
        }
        why = null;
        var stem = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path))!, Path.GetFileNameWithoutExtension(path));
        var sibling = new[] { stem + ".key", stem + ".keyx" }.FirstOrDefault(File.Exists);
        return new KdbxProbe(path, Path.GetFileName(path), $"{major}.{minor}",
            cipher, derivation?.Name ?? "unknown", sibling) { KeyDerivation = derivation };
    }

    /// <summary>Whether the bytes open with the KDBX signature.</summary>
    internal static bool IsKdbx(ReadOnlySpan<byte> bytes) =>
        bytes.Length >= 12
        && BinaryPrimitives.ReadUInt32LittleEndian(bytes) == KdbxFormat.FileSignature1
        && BinaryPrimitives.ReadUInt32LittleEndian(bytes[4..]) == KdbxFormat.FileSignature2;

    private static string CipherName(PwUuid uuid) =>
        uuid.Equals(StandardAesEngine.AesUuid) ? "AES-256"
        : uuid.Equals(ChaCha20Engine.ChaCha20Uuid) ? "ChaCha20"
        : uuid.ToHexString() == "AD68F29F576F4BB9A36AD47AF965346C" ? "Twofish"
        : "unknown";

    /// <summary>KDBX 4's variant dictionary of KDF parameters.</summary>
    private static KdfParameters Variants(ReadOnlySpan<byte> data)
    {
        var p = new KdfParameters(PwUuid.Zero);
        for (var at = 2; at < data.Length;)
        {
            var type = data[at];
            if (type == 0) break;
            var keyLength = BinaryPrimitives.ReadInt32LittleEndian(data[(at + 1)..]);
            var key = Encoding.UTF8.GetString(data.Slice(at + 5, keyLength));
            at += 5 + keyLength;
            var valueLength = BinaryPrimitives.ReadInt32LittleEndian(data[at..]);
            var value = data.Slice(at + 4, valueLength);
            at += 4 + valueLength;
            switch (type)
            {
                case 0x04: p.SetUInt32(key, BinaryPrimitives.ReadUInt32LittleEndian(value)); break;
                case 0x05: p.SetUInt64(key, BinaryPrimitives.ReadUInt64LittleEndian(value)); break;
                case 0x42: p.SetByteArray(key, value.ToArray()); break;
            }
        }
        return p;
    }

    /// <summary>Runs one small Argon2 derivation; says which implementation did it, or null when none works.</summary>
    internal static string? DeriveArgon2Once()
    {
        try
        {
            var db = new PwDatabase();
            var key = new CompositeKey();
            key.AddUserKey(new KcpPassword("qualelia"));
            db.New(IOConnectionInfo.FromPath("argon2-check.kdbx"), key);
            db.KdfParameters = KdfOf(new VaultKeyDerivation(KeyDerivationFunction.Argon2d, 1, 1 << 20, 1));
            using var sink = new MemoryStream();
            new KdbxFile(db).Save(sink, null, KeePassLib.Serialization.KdbxFormat.Default, null);
            return "the managed Argon2 of BouncyCastle.Cryptography";
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            return null;
        }
    }
}
