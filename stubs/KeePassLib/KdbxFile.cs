// Stand-in for KeePassLib (not served on NuGet), written for this project: the KDBX 4 and 3.1 containers (header, keys, blocks).
using System.Buffers.Binary;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using KeePassLib.Cryptography.Cipher;
using KeePassLib.Cryptography.KeyDerivation;
using KeePassLib.Interfaces;
using KeePassLib.Keys;
using KeePassLib.Security;

namespace KeePassLib.Serialization
{
    public sealed class IOConnectionInfo
    {
        public string Path { get; set; } = "";

        public static IOConnectionInfo FromPath(string path) => new() { Path = path ?? throw new ArgumentNullException(nameof(path)) };

        public IOConnectionInfo CloneDeep() => new() { Path = Path };
    }

    public enum KdbxFormat { Default, PlainXml }

    /// <summary>The file is not a KDBX 4 or 3.1 database, or it is damaged.</summary>
    public sealed class KdbxFormatException : Exception
    {
        public KdbxFormatException(string message) : base(message) { }

        public KdbxFormatException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>Reads and writes a database as KDBX 4 (writes 4.1; reads 3.1, 4.0 and 4.1) or as plain XML.</summary>
    public sealed partial class KdbxFile(PwDatabase db)
    {
        private const uint Signature1 = 0x9AA2D903, Signature2 = 0xB54BFB67;
        private const int BlockSize = 1 << 20;
        private const uint InnerChaCha20 = 3;

        /// <summary>The outer header; StartBytes, StreamId and StreamKey are KDBX 3's (null StartBytes in KDBX 4).</summary>
        private sealed record Header(int Length, PwUuid Cipher, PwCompressionAlgorithm Compression, byte[] MasterSeed, byte[] Iv, KdfParameters Kdf,
            byte[]? StartBytes, uint StreamId, byte[] StreamKey);

        /// <summary>
        /// The logger is never used in this stub, whereas KeePassLib reports load progress through
        /// it when one is given.
        /// </summary>
        public void Load(Stream s, KdbxFormat fmt, IStatusLogger? logger)
        {
            ArgumentNullException.ThrowIfNull(s);
            byte[] file;
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                file = ms.ToArray();
            }
            if (fmt == KdbxFormat.PlainXml)
            {
                Guard(() => ReadXml(file, null, []));
                db.IsOpen = true;
                return;
            }

            var h = Guard(() => ReadHeader(file));
            var (encKey, hmacBase) = DeriveKeys(h.MasterSeed, h.Kdf, true);
            if (h.StartBytes is { } start)
            {
                // KDBX 3: the key shows in the payload's start bytes, and the XML holds the header's hash.
                Guard(() => ReadXml(Unzipped(h, Payload3(file, h, encKey, start)), XorStream.Inner(h.StreamId, h.StreamKey), [],
                    SHA256.HashData(file.AsSpan(0, h.Length))));
            }
            else
            {
                // KDBX 4: the key shows in the header's HMAC, and the payload opens with an inner header.
                if (!CryptographicOperations.FixedTimeEquals(Hmac(BlockKey(hmacBase, ulong.MaxValue), file.AsSpan(0, h.Length)), file.AsSpan(h.Length + 32, 32)))
                    throw new InvalidCompositeKeyException();
                Guard(() => ReadInner(Unzipped(h, Payload4(file, h, encKey, hmacBase))));
            }
            db.DataCipherUuid = h.Cipher;
            db.Compression = h.Compression;
            db.KdfParameters = h.Kdf;
            db.IsOpen = true;
        }

        /// <summary>KDBX 4's decrypted payload: the inner header (the inner stream and the attachments), then the XML.</summary>
        private void ReadInner(byte[] plain)
        {
            var inner = new Cursor(plain, 0);
            uint streamId = 0;
            byte[] streamKey = [];
            var binaries = new List<ProtectedBinary>();
            for (var id = inner.Byte(); ; id = inner.Byte())
            {
                var data = inner.Bytes(inner.I32());
                if (id == 0) break;
                if (id == 1) streamId = BinaryPrimitives.ReadUInt32LittleEndian(data);
                else if (id == 2) streamKey = data;
                else if (id == 3) binaries.Add(new ProtectedBinary(data.Length > 0 && (data[0] & 1) != 0, data.Length > 0 ? data[1..] : []));
            }
            ReadXml(plain[inner.Position..], XorStream.Inner(streamId, streamKey), binaries);
        }

        /// <summary>A decrypted payload as its header says it was stored: gunzipped when GZip-compressed.</summary>
        private static byte[] Unzipped(Header h, byte[] plain) => h.Compression == PwCompressionAlgorithm.GZip ? Gunzip(plain) : plain;

        /// <summary>
        /// This stub always writes KDBX 4.1 and never uses the logger, whereas KeePassLib writes
        /// the lowest KDBX version the database needs, which can be 3.1, and reports progress
        /// through the logger.
        /// </summary>
        public void Save(Stream s, PwGroup? subtree, KdbxFormat fmt, IStatusLogger? logger)
        {
            ArgumentNullException.ThrowIfNull(s);
            var root = subtree ?? db.RootGroup;
            if (fmt == KdbxFormat.PlainXml)
            {
                s.Write(WriteXml(root, null, []));
                return;
            }

            var cipher = db.DataCipherUuid;
            var seed = RandomNumberGenerator.GetBytes(32);
            var iv = RandomNumberGenerator.GetBytes(PayloadCipher.IvLength(cipher));
            var streamKey = RandomNumberGenerator.GetBytes(64);
            db.KdfParameters.Randomize();

            using var header = new MemoryStream();
            var w = new BinaryWriter(header);
            w.Write(Signature1);
            w.Write(Signature2);
            w.Write((ushort)1); // minor
            w.Write((ushort)4); // major
            Field(w, 2, cipher.UuidBytes);
            Field(w, 3, BitConverter.GetBytes((uint)db.Compression));
            Field(w, 4, seed);
            Field(w, 7, iv);
            Field(w, 11, db.KdfParameters.Serialize());
            Field(w, 0, "\r\n\r\n"u8.ToArray());
            var headerBytes = header.ToArray();
            var (encKey, hmacBase) = DeriveKeys(seed, db.KdfParameters, false);

            var binaries = new List<ProtectedBinary>();
            var xml = WriteXml(root, XorStream.Inner(InnerChaCha20, streamKey), binaries);
            using var payload = new MemoryStream();
            var pw = new BinaryWriter(payload);
            Field(pw, 1, BitConverter.GetBytes(InnerChaCha20));
            Field(pw, 2, streamKey);
            foreach (var b in binaries) Field(pw, 3, [(byte)(b.IsProtected ? 1 : 0), .. b.Span]);
            Field(pw, 0, []);
            pw.Write(xml);
            var plain = payload.ToArray();
            if (db.Compression == PwCompressionAlgorithm.GZip)
            {
                using var zipped = new MemoryStream();
                using (var gz = new GZipStream(zipped, CompressionLevel.Optimal, true)) gz.Write(plain);
                plain = zipped.ToArray();
            }
            var cipherText = PayloadCipher.Run(cipher, true, encKey, iv, plain);

            var o = new BinaryWriter(s, Encoding.UTF8, true);
            o.Write(headerBytes);
            o.Write(SHA256.HashData(headerBytes));
            o.Write(Hmac(BlockKey(hmacBase, ulong.MaxValue), headerBytes));
            ulong index = 0;
            foreach (var data in cipherText.Chunk(BlockSize).Append([]))
            {
                o.Write(BlockHmac(hmacBase, index++, data));
                o.Write(data.Length);
                o.Write(data);
            }
            o.Flush();
        }

        private static Header ReadHeader(byte[] file)
        {
            var r = new Cursor(file, 0);
            if (file.Length < 12 || r.U32() != Signature1 || r.U32() != Signature2)
                throw new KdbxFormatException("The file is not a KeePass database (wrong signature).");
            var minor = r.U16();
            var major = r.U16();
            if (major is not (3 or 4)) throw new KdbxFormatException($"KDBX {major}.{minor} is not supported; only KDBX 3.1 and 4 files are read.");
            PwUuid? cipher = null;
            var compression = PwCompressionAlgorithm.None;
            byte[]? seed = null, iv = null, transformSeed = null, streamKey = null, startBytes = null;
            ulong? rounds = null;
            uint streamId = 0;
            KdfParameters? kdf = null;
            for (var id = r.Byte(); ; id = r.Byte())
            {
                var data = r.Bytes(major == 4 ? r.I32() : r.U16());
                if (id == 0) break;
                // Header fields other than these are skipped here, including KDBX 4's public
                // custom data, which KeePassLib reads into the database.
                switch (id)
                {
                    case 2: cipher = new PwUuid(data); break;
                    case 3:
                        var c = BinaryPrimitives.ReadUInt32LittleEndian(data);
                        compression = c <= 1 ? (PwCompressionAlgorithm)c : throw new KdbxFormatException($"Compression {c} is not supported.");
                        break;
                    case 4: seed = data.Length == 32 ? data : throw new KdbxFormatException("The master seed has a wrong length."); break;
                    case 7: iv = data; break;
                    case 11: kdf = KdfParameters.Deserialize(data); break;
                    case 5 when major == 3: transformSeed = data; break;
                    case 6 when major == 3: rounds = BinaryPrimitives.ReadUInt64LittleEndian(data); break;
                    case 8 when major == 3: streamKey = data; break;
                    case 9 when major == 3: startBytes = data; break;
                    case 10 when major == 3: streamId = BinaryPrimitives.ReadUInt32LittleEndian(data); break;
                }
            }
            var length = r.Position;
            if (major == 3)
            {
                // KDBX 3 checks its header by a hash in the XML, and derives its key by AES-KDF alone.
                if (transformSeed is null || rounds is null || streamKey is null || startBytes is null)
                    throw new KdbxFormatException("The header lacks a required field.");
                kdf = new KdfParameters(AesKdf.AesKdfUuid);
                kdf.SetByteArray(AesKdf.ParamSeed, transformSeed);
                kdf.SetUInt64(AesKdf.ParamRounds, rounds.Value);
            }
            else
            {
                if (!SHA256.HashData(file.AsSpan(0, length)).AsSpan().SequenceEqual(r.Bytes(32)))
                    throw new KdbxFormatException("The header's checksum does not match; the file is damaged.");
                r.Bytes(32); // the header HMAC, checked once the key is known
            }
            if (cipher is null || seed is null || iv is null || kdf is null)
                throw new KdbxFormatException("The header lacks a required field.");
            PayloadCipher.IvLength(cipher);
            return new Header(length, cipher, compression, seed, iv, kdf, startBytes, streamId, streamKey ?? []);
        }

        /// <summary>KDBX 4's payload: HMAC-checked blocks after the header's hash and HMAC, then decrypted.</summary>
        private static byte[] Payload4(byte[] file, Header h, byte[] encKey, byte[] hmacBase)
        {
            var r = new Cursor(file, h.Length + 64);
            using var cipherText = new MemoryStream();
            for (ulong i = 0; ; i++)
            {
                var mac = r.Bytes(32);
                var length = r.I32();
                if (length < 0) throw new KdbxFormatException("A block has a negative length; the file is damaged.");
                var data = r.Bytes(length);
                if (!CryptographicOperations.FixedTimeEquals(mac, BlockHmac(hmacBase, i, data)))
                    throw new KdbxFormatException($"Block {i} failed its integrity check; the file is damaged.");
                if (length == 0) break;
                cipherText.Write(data);
            }
            return PayloadCipher.Run(h.Cipher, false, encKey, h.Iv, cipherText.ToArray());
        }

        /// <summary>KDBX 3's payload: decrypted whole, opening with the header's stream start bytes (a wrong key shows
        /// there or in the padding), then SHA-256-checked blocks (index, hash, length, data; an empty block ends them).</summary>
        private static byte[] Payload3(byte[] file, Header h, byte[] encKey, byte[] start)
        {
            byte[] plain;
            try { plain = PayloadCipher.Run(h.Cipher, false, encKey, h.Iv, file[h.Length..]); }
            catch (CryptographicException) { throw new InvalidCompositeKeyException(); }
            if (plain.Length < start.Length || !CryptographicOperations.FixedTimeEquals(plain.AsSpan(0, start.Length), start))
                throw new InvalidCompositeKeyException();
            var r = new Cursor(plain, start.Length);
            using var blocks = new MemoryStream();
            for (uint i = 0; ; i++)
            {
                if (r.U32() != i) throw new KdbxFormatException($"Block {i} is out of order; the file is damaged.");
                var hash = r.Bytes(32);
                var data = r.Bytes(r.I32());
                if (data.Length == 0) break;
                if (!SHA256.HashData(data).AsSpan().SequenceEqual(hash))
                    throw new KdbxFormatException($"Block {i} failed its integrity check; the file is damaged.");
                blocks.Write(data);
            }
            return blocks.ToArray();
        }

        /// <summary>The payload key and the HMAC base key; challenge-response parts answer the master seed.</summary>
        private (byte[] EncKey, byte[] HmacBase) DeriveKeys(byte[] seed, KdfParameters kdf, bool loading)
        {
            var raw = db.MasterKey.GenerateRawKey();
            var transformed = loading ? Guard(() => kdf.Transform(raw)) : kdf.Transform(raw);
            var cr = db.MasterKey.ChallengeResponseHash(seed) ?? [];
            byte[] material = [.. seed, .. cr, .. transformed];
            return (SHA256.HashData(material), SHA512.HashData([.. material, 1]));
        }

        private static byte[] BlockKey(byte[] hmacBase, ulong index)
        {
            var input = new byte[8 + hmacBase.Length];
            BinaryPrimitives.WriteUInt64LittleEndian(input, index);
            hmacBase.CopyTo(input, 8);
            return SHA512.HashData(input);
        }

        private static byte[] BlockHmac(byte[] hmacBase, ulong index, byte[] data)
        {
            var prefix = new byte[12];
            BinaryPrimitives.WriteUInt64LittleEndian(prefix, index);
            BinaryPrimitives.WriteInt32LittleEndian(prefix.AsSpan(8), data.Length);
            using var mac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, BlockKey(hmacBase, index));
            mac.AppendData(prefix);
            mac.AppendData(data);
            return mac.GetHashAndReset();
        }

        private static byte[] Hmac(byte[] key, ReadOnlySpan<byte> data) => HMACSHA256.HashData(key, data);

        private static void Field(BinaryWriter w, byte id, byte[] data)
        {
            w.Write(id);
            w.Write(data.Length);
            w.Write(data);
        }

        /// <summary>Runs a parsing step, turning anything but a format or key error into a KdbxFormatException.</summary>
        private static T Guard<T>(Func<T> step)
        {
            try { return step(); }
            catch (Exception e) when (e is not (KdbxFormatException or InvalidCompositeKeyException or OutOfMemoryException))
            {
                throw new KdbxFormatException($"The file is damaged or not a readable KeePass database: {e.Message}", e);
            }
        }

        private static void Guard(Action step) => Guard(() => { step(); return 0; });

        /// <summary>Reads little-endian values from a byte array; running past its end means a truncated file.</summary>
        private sealed class Cursor(byte[] data, int position)
        {
            public int Position => position;

            public byte[] Bytes(int count)
            {
                if (count < 0 || count > data.Length - position) throw new KdbxFormatException("The file is truncated.");
                var result = data.AsSpan(position, count).ToArray();
                position += count;
                return result;
            }

            public byte Byte() => Bytes(1)[0];
            public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Bytes(2));
            public uint U32() => BinaryPrimitives.ReadUInt32LittleEndian(Bytes(4));
            public int I32() => BinaryPrimitives.ReadInt32LittleEndian(Bytes(4));
        }
    }
}
