// Stand-in for KeePassLib (not served on NuGet), written for this project: ciphers and key derivation of KDBX 4.
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using KeePassLib.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace KeePassLib.Cryptography.Cipher
{
    /// <summary>
    /// Only the UUID is kept here, while KeePassLib's StandardAesEngine is a cipher engine with
    /// EncryptStream and DecryptStream. In this stub, payload encryption and decryption go through
    /// PayloadCipher.Run instead.
    /// </summary>
    public sealed class StandardAesEngine
    {
        /// <summary>AES-256 in CBC mode with PKCS#7 padding.</summary>
        public static PwUuid AesUuid { get; } = PwUuid.FromHex("31C1F2E6BF714350BE5805216AFC5AFF");
    }

    /// <summary>
    /// As with the AES engine above, only the UUID is kept here, and the ChaCha20 payload cipher
    /// runs through PayloadCipher rather than through an engine object as in KeePassLib.
    /// </summary>
    public sealed class ChaCha20Engine
    {
        /// <summary>ChaCha20 (RFC 7539) with a 12-byte nonce.</summary>
        public static PwUuid ChaCha20Uuid { get; } = PwUuid.FromHex("D6038A2B8B6F4CB5A524339A31DBB59A");
    }

    /// <summary>The outer payload ciphers.</summary>
    internal static class PayloadCipher
    {
        internal static int IvLength(PwUuid cipher) =>
            cipher.Equals(StandardAesEngine.AesUuid) ? 16 :
            cipher.Equals(ChaCha20Engine.ChaCha20Uuid) ? 12 :
            throw new NotSupportedException($"Cipher {cipher.ToHexString()} is not supported.");

        internal static byte[] Run(PwUuid cipher, bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            if (IvLength(cipher) != iv.Length) throw new CryptographicException("The encryption IV has a wrong length.");
            if (cipher.Equals(ChaCha20Engine.ChaCha20Uuid))
                return Stream(new ChaCha7539Engine(), key, iv).Process(data);
            using var aes = Aes.Create();
            aes.Key = key;
            return encrypt ? aes.EncryptCbc(data, iv) : aes.DecryptCbc(data, iv);
        }

        internal static XorStream Stream(IStreamCipher engine, byte[] key, byte[] iv)
        {
            engine.Init(true, new ParametersWithIV(new KeyParameter(key), iv));
            return new XorStream(engine);
        }
    }

    /// <summary>A running key stream; each call continues where the last one stopped.</summary>
    internal sealed class XorStream(IStreamCipher engine)
    {
        internal byte[] Process(byte[] data)
        {
            var output = new byte[data.Length];
            engine.ProcessBytes(data, 0, data.Length, output, 0);
            return output;
        }

        /// <summary>The inner random stream for protected values: id 2 Salsa20, id 3 ChaCha20.</summary>
        internal static XorStream Inner(uint id, byte[] key) => id switch
        {
            2 => PayloadCipher.Stream(new Salsa20Engine(), SHA256.HashData(key), [0xE8, 0x30, 0x09, 0x4B, 0x97, 0x20, 0x5D, 0x2A]),
            3 => Inner3(SHA512.HashData(key)),
            _ => throw new NotSupportedException($"Inner random stream {id} is not supported."),
        };

        private static XorStream Inner3(byte[] h) => PayloadCipher.Stream(new ChaCha7539Engine(), h[..32], h[32..44]);
    }
}

namespace KeePassLib.Cryptography.KeyDerivation
{
    /// <summary>The KDF's settings: a KDBX variant dictionary whose "$UUID" names the KDF.</summary>
    public sealed class KdfParameters
    {
        internal const string UuidKey = "$UUID";
        private readonly OrderedDictionary<string, object> _values = new(StringComparer.Ordinal);

        public KdfParameters(PwUuid kdfUuid) => SetByteArray(UuidKey, (kdfUuid ?? throw new ArgumentNullException(nameof(kdfUuid))).UuidBytes);

        public PwUuid KdfUuid => GetByteArray(UuidKey) is { Length: 16 } b ? new PwUuid(b) : PwUuid.Zero;

        public void SetUInt32(string key, uint value) => _values[key] = value;
        public void SetUInt64(string key, ulong value) => _values[key] = value;
        public void SetBool(string key, bool value) => _values[key] = value;
        public void SetInt32(string key, int value) => _values[key] = value;
        public void SetInt64(string key, long value) => _values[key] = value;
        public void SetString(string key, string value) => _values[key] = value ?? throw new ArgumentNullException(nameof(value));
        public void SetByteArray(string key, byte[] value) => _values[key] = (byte[])(value ?? throw new ArgumentNullException(nameof(value))).Clone();

        public uint GetUInt32(string key, uint def) => _values.TryGetValue(key, out var v) && v is uint u ? u : def;
        public ulong GetUInt64(string key, ulong def) => _values.TryGetValue(key, out var v) && v is ulong u ? u : def;
        public bool GetBool(string key, bool def) => _values.TryGetValue(key, out var v) && v is bool b ? b : def;
        public string? GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public byte[]? GetByteArray(string key) => _values.TryGetValue(key, out var v) && v is byte[] b ? (byte[])b.Clone() : null;
        public bool Remove(string key) => _values.Remove(key);

        public KdfParameters CloneDeep()
        {
            var copy = new KdfParameters(KdfUuid);
            foreach (var (k, v) in _values) copy._values[k] = v is byte[] b ? b.Clone() : v;
            return copy;
        }

        /// <summary>
        /// KeePassLib writes and reads these parameters through the public static
        /// KdfParameters.SerializeExt and DeserializeExt, while here the pair is an internal
        /// instance Serialize and a static Deserialize.
        /// </summary>
        internal byte[] Serialize()
        {
            using var ms = new MemoryStream();
            using var w = new BinaryWriter(ms);
            w.Write((ushort)0x0100);
            foreach (var (k, v) in _values)
            {
                var (type, data) = v switch
                {
                    uint u => (0x04, BitConverter.GetBytes(u)),
                    ulong u => (0x05, BitConverter.GetBytes(u)),
                    bool b => (0x08, [(byte)(b ? 1 : 0)]),
                    int i => (0x0C, BitConverter.GetBytes(i)),
                    long l => (0x0D, BitConverter.GetBytes(l)),
                    string s => (0x18, Encoding.UTF8.GetBytes(s)),
                    byte[] b => (0x42, b),
                    _ => throw new InvalidOperationException(),
                };
                var name = Encoding.UTF8.GetBytes(k);
                w.Write((byte)type);
                w.Write(name.Length);
                w.Write(name);
                w.Write(data.Length);
                w.Write(data);
            }
            w.Write((byte)0);
            return ms.ToArray();
        }

        internal static KdfParameters Deserialize(byte[] bytes)
        {
            var p = new KdfParameters(PwUuid.Zero);
            p._values.Clear();
            var r = new ReadOnlySpan<byte>(bytes);
            if ((BinaryPrimitives.ReadUInt16LittleEndian(r) & 0xFF00) > 0x0100) throw new FormatException("The KDF parameters have an unsupported version.");
            r = r[2..];
            while (r[0] != 0)
            {
                var type = r[0];
                var nameLength = BinaryPrimitives.ReadInt32LittleEndian(r[1..]);
                var name = Encoding.UTF8.GetString(r.Slice(5, nameLength));
                r = r[(5 + nameLength)..];
                var length = BinaryPrimitives.ReadInt32LittleEndian(r);
                var d = r.Slice(4, length);
                r = r[(4 + length)..];
                p._values[name] = type switch
                {
                    0x04 => BinaryPrimitives.ReadUInt32LittleEndian(d),
                    0x05 => BinaryPrimitives.ReadUInt64LittleEndian(d),
                    0x08 => d[0] != 0,
                    0x0C => BinaryPrimitives.ReadInt32LittleEndian(d),
                    0x0D => BinaryPrimitives.ReadInt64LittleEndian(d),
                    0x18 => Encoding.UTF8.GetString(d),
                    0x42 => d.ToArray(),
                    _ => throw new FormatException($"The KDF parameters hold an unknown type 0x{type:X2}."),
                };
            }
            return p;
        }

        /// <summary>Sets a fresh random seed or salt and fills in settings that are missing.</summary>
        internal void Randomize()
        {
            // This fills in missing rounds, or missing parallelism, memory, iterations and
            // version, besides replacing the seed or salt, while the Randomize of KeePassLib's
            // AesKdf and Argon2Kdf engines replaces only the seed or salt. In KeePassLib that
            // method also lives on the KDF engine, not on KdfParameters.
            var uuid = KdfUuid;
            if (uuid.Equals(AesKdf.AesKdfUuid))
            {
                SetUInt64(AesKdf.ParamRounds, GetUInt64(AesKdf.ParamRounds, AesKdf.DefaultRounds));
                SetByteArray(AesKdf.ParamSeed, CryptoRandom.Instance.GetRandomBytes(32));
            }
            else if (Argon2Kdf.IsArgon2(uuid))
            {
                SetByteArray(Argon2Kdf.ParamSalt, CryptoRandom.Instance.GetRandomBytes(32));
                SetUInt32(Argon2Kdf.ParamParallelism, GetUInt32(Argon2Kdf.ParamParallelism, Argon2Kdf.DefaultParallelism));
                SetUInt64(Argon2Kdf.ParamMemory, GetUInt64(Argon2Kdf.ParamMemory, Argon2Kdf.DefaultMemory));
                SetUInt64(Argon2Kdf.ParamIterations, GetUInt64(Argon2Kdf.ParamIterations, Argon2Kdf.DefaultIterations));
                SetUInt32(Argon2Kdf.ParamVersion, GetUInt32(Argon2Kdf.ParamVersion, Argon2Kdf.Version13));
            }
            else throw new NotSupportedException($"KDF {uuid.ToHexString()} is not supported.");
        }

        /// <summary>Derives the transformed key from the raw composite key.</summary>
        internal byte[] Transform(byte[] rawKey)
        {
            var uuid = KdfUuid;
            if (uuid.Equals(AesKdf.AesKdfUuid)) return AesKdf.Transform(this, rawKey);
            if (Argon2Kdf.IsArgon2(uuid)) return Argon2Kdf.Transform(this, rawKey);
            throw new NotSupportedException($"KDF {uuid.ToHexString()} is not supported.");
        }
    }

    public sealed class AesKdf
    {
        public static readonly PwUuid AesKdfUuid = PwUuid.FromHex("C9D9F39A628A4460BF740D08C18A4FEA");
        public const string ParamRounds = "R";
        public const string ParamSeed = "S";
        internal const ulong DefaultRounds = 600_000;

        internal static byte[] Transform(KdfParameters p, byte[] rawKey)
        {
            var seed = p.GetByteArray(ParamSeed) ?? throw new FormatException("The AES-KDF seed is missing.");
            var rounds = p.GetUInt64(ParamRounds, ulong.MaxValue);
            if (seed.Length != 32 || rounds == ulong.MaxValue) throw new FormatException("The AES-KDF parameters are invalid.");
            using var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = seed;
            using var t = aes.CreateEncryptor();
            byte[] block = (byte[])rawKey.Clone(), next = new byte[32];
            for (ulong i = 0; i < rounds; i++)
            {
                t.TransformBlock(block, 0, 32, next, 0);
                (block, next) = (next, block);
            }
            return SHA256.HashData(block);
        }
    }

    public sealed class Argon2Kdf
    {
        public static readonly PwUuid Argon2dUuid = PwUuid.FromHex("EF636DDF8C29444B91F7A9A403E30A0C");
        public static readonly PwUuid Argon2idUuid = PwUuid.FromHex("9E298B1956DB4773B23DFC3EC6F0A1E6");
        public const string ParamSalt = "S";
        public const string ParamParallelism = "P";
        public const string ParamMemory = "M";
        public const string ParamIterations = "I";
        public const string ParamVersion = "V";
        public const string ParamSecretKey = "K";
        public const string ParamAssocData = "A";
        internal const uint DefaultParallelism = 2;
        internal const ulong DefaultMemory = 64UL * 1024 * 1024;
        internal const ulong DefaultIterations = 2;
        internal const uint Version13 = 0x13;

        internal static bool IsArgon2(PwUuid uuid) => uuid.Equals(Argon2dUuid) || uuid.Equals(Argon2idUuid);

        internal static byte[] Transform(KdfParameters p, byte[] rawKey)
        {
            var salt = p.GetByteArray(ParamSalt) ?? throw new FormatException("The Argon2 salt is missing.");
            var version = p.GetUInt32(ParamVersion, Version13);
            if (version is not (0x10 or 0x13)) throw new FormatException($"Argon2 version 0x{version:X} is not supported.");
            var builder = new Argon2Parameters.Builder(p.KdfUuid.Equals(Argon2idUuid) ? Argon2Parameters.Argon2id : Argon2Parameters.Argon2d)
                .WithVersion((int)version)
                .WithSalt(salt)
                .WithParallelism(checked((int)p.GetUInt32(ParamParallelism, DefaultParallelism)))
                .WithMemoryAsKB(checked((int)(p.GetUInt64(ParamMemory, DefaultMemory) / 1024)))
                .WithIterations(checked((int)p.GetUInt64(ParamIterations, DefaultIterations)));
            if (p.GetByteArray(ParamSecretKey) is { } secret) builder.WithSecret(secret);
            if (p.GetByteArray(ParamAssocData) is { } assoc) builder.WithAdditional(assoc);
            var generator = new Argon2BytesGenerator();
            generator.Init(builder.Build());
            var output = new byte[32];
            generator.GenerateBytes(rawKey, output);
            return output;
        }
    }
}
