// Stand-in for KeePassLib (not served on NuGet), written for this project: UUIDs, constants, small shared types.
using System.Security.Cryptography;

namespace KeePassLib
{
    /// <summary>A 16-byte identifier of groups, entries, ciphers and KDFs.</summary>
    public sealed class PwUuid : IEquatable<PwUuid>
    {
        public const uint UuidSize = 16;
        public static readonly PwUuid Zero = new(false);
        private readonly byte[] _bytes = new byte[UuidSize];

        public PwUuid(bool createNew)
        {
            if (createNew)
                do RandomNumberGenerator.Fill(_bytes); while (_bytes.All(b => b == 0));
        }

        public PwUuid(byte[] bytes)
        {
            ArgumentNullException.ThrowIfNull(bytes);
            if (bytes.Length != UuidSize) throw new ArgumentException("A UUID has 16 bytes.", nameof(bytes));
            bytes.CopyTo(_bytes, 0);
        }

        internal static PwUuid FromHex(string hex) => new(Convert.FromHexString(hex));

        public byte[] UuidBytes => (byte[])_bytes.Clone();

        public string ToHexString() => Convert.ToHexString(_bytes);

        public bool Equals(PwUuid? other) => other is not null && _bytes.AsSpan().SequenceEqual(other._bytes);

        public override bool Equals(object? obj) => Equals(obj as PwUuid);

        public override int GetHashCode() => BitConverter.ToInt32(_bytes, 0) ^ BitConverter.ToInt32(_bytes, 12);

        public override string ToString() => ToHexString();
    }

    public static class PwDefs
    {
        public const string TitleField = "Title";
        public const string UserNameField = "UserName";
        public const string PasswordField = "Password";
        public const string UrlField = "URL";
        public const string NotesField = "Notes";

        public static bool IsStandardField(string name) =>
            name is TitleField or UserNameField or PasswordField or UrlField or NotesField;
    }

    public enum PwCompressionAlgorithm { None = 0, GZip = 1 }

    public enum PwIcon
    {
        Key = 0, World = 1, Warning = 2, NetworkServer = 3, MarkedDirectory = 4, UserCommunication = 5,
        Parts = 6, Notepad = 7, WorldSocket = 8, Identity = 9, PaperReady = 10, Digicam = 11,
        IRCommunication = 12, MultiKeys = 13, Energy = 14, Scanner = 15, WorldStar = 16, CDRom = 17,
        Monitor = 18, EMail = 19, Configuration = 20, ClipboardReady = 21, PaperNew = 22, Screen = 23,
        EnergyCareful = 24, EMailBox = 25, Disk = 26, Drive = 27, PaperQ = 28, TerminalEncrypted = 29,
        Console = 30, Printer = 31, ProgramIcons = 32, Run = 33, Settings = 34, WorldComputer = 35,
        Archive = 36, Homebanking = 37, DriveWindows = 38, Clock = 39, EMailSearch = 40, PaperFlag = 41,
        Memory = 42, TrashBin = 43, Note = 44, Expired = 45, Info = 46, Package = 47, Folder = 48,
        FolderOpen = 49, FolderPackage = 50, LockOpen = 51, PaperLocked = 52, Checked = 53, Pen = 54,
        Thumbnail = 55, Book = 56, List = 57, UserKey = 58, Tool = 59, Home = 60, Star = 61, Tux = 62,
        Feather = 63, Apple = 64, Wiki = 65, Money = 66, Certificate = 67, BlackBerry = 68,
        Count = 69
    }
}

namespace KeePassLib.Delegates
{
    public delegate bool EntryHandler(PwEntry pe);
    public delegate bool GroupHandler(PwGroup pg);
}

namespace KeePassLib.Resources
{
    public static class KLRes
    {
        /// <summary>
        /// The text is fixed here, while KeePassLib's KLRes can swap its strings for translated
        /// ones, which this stub has no way to do.
        /// </summary>
        public static string InvalidCompositeKey => "The composite key is invalid.";
        public static string FileCorrupted => "The file is corrupted.";
    }
}

namespace KeePassLib.Interfaces
{
    /// <summary>Receives progress of long operations; the stand-in reports nothing.</summary>
    public interface IStatusLogger { }

    /// <summary>The times that groups and entries carry.</summary>
    internal interface ITimeLogger
    {
        DateTime CreationTime { get; set; }
        DateTime LastModificationTime { get; set; }
        DateTime LastAccessTime { get; set; }
        DateTime ExpiryTime { get; set; }
        bool Expires { get; set; }
        ulong UsageCount { get; set; }
        DateTime LocationChanged { get; set; }
    }
}

namespace KeePassLib.Cryptography
{
    public sealed class CryptoRandom
    {
        public static CryptoRandom Instance { get; } = new();

        private CryptoRandom() { }

        /// <summary>
        /// This draws straight from the system generator, while KeePassLib's CryptoRandom also
        /// mixes in entropy given through its AddEntropy method, which this stub lacks.
        /// </summary>
        public byte[] GetRandomBytes(uint count) => RandomNumberGenerator.GetBytes(checked((int)count));
    }
}
