// Stand-in for KeePassLib (not served on NuGet), written for this project: the master key and its parts.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using KeePassLib.Resources;
using KeePassLib.Security;

namespace KeePassLib.Keys
{
    /// <summary>One part of a composite key: 32 bytes of key data.</summary>
    public interface IUserKey
    {
        ProtectedBinary? KeyData { get; }
    }

    /// <summary>A key part that answers the file's master seed instead of carrying key data.</summary>
    public interface IChallengeResponseUserKey : IUserKey
    {
        byte[] GetResponse(byte[] pbChallenge);
    }

    public sealed class InvalidCompositeKeyException : Exception
    {
        public InvalidCompositeKeyException() : base(KLRes.InvalidCompositeKey) { }
    }

    public sealed class CompositeKey
    {
        private readonly List<IUserKey> _keys = [];

        public IReadOnlyList<IUserKey> UserKeys => _keys;

        public uint UserKeyCount => (uint)_keys.Count;

        public void AddUserKey(IUserKey key) => _keys.Add(key ?? throw new ArgumentNullException(nameof(key)));

        public bool RemoveUserKey(IUserKey key) => _keys.Remove(key);

        public bool ContainsType(Type keyType) => _keys.Any(keyType.IsInstanceOfType);

        /// <summary>SHA-256 over the concatenated key data of the parts that have it.</summary>
        internal byte[] GenerateRawKey()
        {
            using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            foreach (var k in _keys)
                if (k.KeyData is { } data) sha.AppendData(data.Span);
            return sha.GetHashAndReset();
        }

        /// <summary>SHA-256 over all challenge-response answers to the seed, or null without such parts.</summary>
        internal byte[]? ChallengeResponseHash(byte[] masterSeed)
        {
            var parts = _keys.OfType<IChallengeResponseUserKey>().ToList();
            if (parts.Count == 0) return null;
            using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            foreach (var k in parts) sha.AppendData(k.GetResponse((byte[])masterSeed.Clone()));
            return sha.GetHashAndReset();
        }
    }

    public sealed class KcpPassword : IUserKey
    {
        public KcpPassword(string password) : this(Encoding.UTF8.GetBytes(password ?? throw new ArgumentNullException(nameof(password)))) { }

        public KcpPassword(byte[] utf8) =>
            KeyData = new ProtectedBinary(true, SHA256.HashData(utf8 ?? throw new ArgumentNullException(nameof(utf8))));

        public ProtectedBinary KeyData { get; }
    }

    public sealed class KcpKeyFile : IUserKey
    {
        /// <summary>Reads the key file; throws when it cannot be read or is a malformed XML key file.</summary>
        public KcpKeyFile(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            KeyData = new ProtectedBinary(true, KeyOf(File.ReadAllBytes(path)));
        }

        public string Path { get; }

        public ProtectedBinary KeyData { get; }

        private static byte[] KeyOf(byte[] file)
        {
            if (file.Length == 32) return file;
            if (file.Length == 64 && file.All(b => Uri.IsHexDigit((char)b))) return Convert.FromHexString(Encoding.ASCII.GetString(file));
            if (XmlKey(file) is { } xml) return xml;
            return SHA256.HashData(file);
        }

        /// <summary>The key of an XML key file (version 1.0 or 2.0), or null for a file that is no such XML.</summary>
        private static byte[]? XmlKey(byte[] file)
        {
            XDocument doc;
            try
            {
                using var ms = new MemoryStream(file);
                doc = XDocument.Load(ms);
            }
            catch (System.Xml.XmlException) { return null; }
            if (doc.Root?.Name.LocalName != "KeyFile") return null;

            var version = doc.Root.Element("Meta")?.Element("Version")?.Value.Trim() ?? "";
            var data = doc.Root.Element("Key")?.Element("Data") ?? throw new FormatException("The key file has no key data.");
            if (version.StartsWith("1.", StringComparison.Ordinal))
                return Convert.FromBase64String(data.Value.Trim());
            if (!version.StartsWith("2.", StringComparison.Ordinal))
                throw new FormatException($"Key file version '{version}' is not supported.");

            var key = Convert.FromHexString(string.Concat(data.Value.Where(c => !char.IsWhiteSpace(c))));
            var hash = data.Attribute("Hash")?.Value;
            if (hash is not null && !string.Equals(hash, HashTag(key), StringComparison.OrdinalIgnoreCase))
                throw new FormatException("The key file's data does not match its hash.");
            return key;
        }

        private static string HashTag(byte[] key) => Convert.ToHexString(SHA256.HashData(key), 0, 4);

        /// <summary>Writes a new XML key file (version 2.0) holding 32 random bytes.</summary>
        public static void Create(string path, byte[]? additionalEntropy)
        {
            var key = RandomNumberGenerator.GetBytes(32);
            if (additionalEntropy is { Length: > 0 }) key = SHA256.HashData([.. key, .. additionalEntropy]);
            var hex = Convert.ToHexString(key);
            string Line(int start) => "\t\t\t" + string.Join(' ', Enumerable.Range(0, 4).Select(i => hex.Substring(start + i * 8, 8)));
            var text = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<KeyFile>\n\t<Meta>\n\t\t<Version>2.0</Version>\n\t</Meta>\n"
                + $"\t<Key>\n\t\t<Data Hash=\"{HashTag(key)}\">\n{Line(0)}\n{Line(32)}\n\t\t</Data>\n\t</Key>\n</KeyFile>\n";
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }
    }
}
