// Stand-in for KeePassLib (not served on NuGet), written for this project: an open database and its settings.
using KeePassLib.Collections;
using KeePassLib.Cryptography.Cipher;
using KeePassLib.Cryptography.KeyDerivation;
using KeePassLib.Interfaces;
using KeePassLib.Keys;
using KeePassLib.Serialization;

namespace KeePassLib
{
    public sealed class PwDatabase
    {
        public PwDatabase() => Reset();

        public bool IsOpen { get; internal set; }
        public PwGroup RootGroup { get; set; } = null!;
        public CompositeKey MasterKey { get; set; } = null!;
        public IOConnectionInfo IOConnectionInfo { get; set; } = null!;
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public bool RecycleBinEnabled { get; set; }
        public PwUuid RecycleBinUuid { get; set; } = PwUuid.Zero;
        public PwUuid DataCipherUuid { get; set; } = null!;
        public KdfParameters KdfParameters { get; set; } = null!;
        public PwCompressionAlgorithm Compression { get; set; }
        public StringDictionaryEx CustomData { get; set; } = null!;
        public int HistoryMaxItems { get; set; }
        public long HistoryMaxSize { get; set; }

        /// <summary>The parameters a new database gets: Argon2d, 2 iterations, 64 MiB, parallelism 2.</summary>
        public static KdfParameters DefaultKdfParameters()
        {
            var p = new KdfParameters(Argon2Kdf.Argon2dUuid);
            p.SetUInt64(Argon2Kdf.ParamIterations, Argon2Kdf.DefaultIterations);
            p.SetUInt64(Argon2Kdf.ParamMemory, Argon2Kdf.DefaultMemory);
            p.SetUInt32(Argon2Kdf.ParamParallelism, Argon2Kdf.DefaultParallelism);
            p.SetUInt32(Argon2Kdf.ParamVersion, Argon2Kdf.Version13);
            return p;
        }

        private void Reset()
        {
            IsOpen = false;
            RootGroup = new PwGroup(true, true);
            MasterKey = new CompositeKey();
            IOConnectionInfo = new IOConnectionInfo();
            Name = Description = "";
            RecycleBinEnabled = true;
            RecycleBinUuid = PwUuid.Zero;
            DataCipherUuid = StandardAesEngine.AesUuid;
            KdfParameters = DefaultKdfParameters();
            Compression = PwCompressionAlgorithm.GZip;
            CustomData = new StringDictionaryEx();
            HistoryMaxItems = 10;
            HistoryMaxSize = 6 * 1024 * 1024;
        }

        /// <summary>Starts a new, empty database whose root group is named after the file.</summary>
        public void New(IOConnectionInfo ioc, CompositeKey key)
        {
            ArgumentNullException.ThrowIfNull(ioc);
            Reset();
            IOConnectionInfo = ioc;
            MasterKey = key ?? throw new ArgumentNullException(nameof(key));
            RootGroup = new PwGroup(true, true, Path.GetFileNameWithoutExtension(ioc.Path), PwIcon.FolderOpen);
            IsOpen = true;
        }

        /// <summary>Reads the file; throws InvalidCompositeKeyException for a wrong key, KdbxFormatException for a damaged file.</summary>
        public void Open(IOConnectionInfo ioc, CompositeKey key, IStatusLogger? logger)
        {
            ArgumentNullException.ThrowIfNull(ioc);
            Reset();
            IOConnectionInfo = ioc;
            MasterKey = key ?? throw new ArgumentNullException(nameof(key));
            try
            {
                // Reads ioc.Path only as a local file, unlike KeePassLib, which opens the source
                // through IOConnection and can also read URLs.
                using var s = File.OpenRead(ioc.Path);
                new KdbxFile(this).Load(s, KdbxFormat.Default, logger);
            }
            catch
            {
                Reset();
                throw;
            }
        }

        public void Save(IStatusLogger? logger) => Write(IOConnectionInfo.Path, logger);

        public void SaveAs(IOConnectionInfo ioc, bool makeCurrent, IStatusLogger? logger)
        {
            ArgumentNullException.ThrowIfNull(ioc);
            Write(ioc.Path, logger);
            if (makeCurrent) IOConnectionInfo = ioc;
        }

        /// <summary>Writes a temporary file beside the target, then moves it over the target.</summary>
        private void Write(string path, IStatusLogger? logger)
        {
            if (!IsOpen) throw new InvalidOperationException("The database is not open.");
            ArgumentException.ThrowIfNullOrEmpty(path);
            var full = Path.GetFullPath(path);
            var temp = Path.Combine(Path.GetDirectoryName(full)!, $".{Path.GetFileName(full)}.{Convert.ToHexString(Guid.NewGuid().ToByteArray())[..8]}.tmp");
            try
            {
                // Writes only to a local path through a plain FileStream, unlike KeePassLib, which
                // saves through IOConnection.
                using (var s = new FileStream(temp, FileMode.CreateNew, FileAccess.Write))
                {
                    new KdbxFile(this).Save(s, null, KdbxFormat.Default, logger);
                    s.Flush(true);
                }
                File.Move(temp, full, true);
            }
            finally
            {
                if (File.Exists(temp)) File.Delete(temp);
            }
        }

        public void Close() => Reset();
    }
}
