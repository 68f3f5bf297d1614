using System;
using System.Buffers.Text;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using Qualelia.Core.Audit;

namespace Qualelia.Core.Account
{
    /// <summary>
    /// Where this install remembers the account it is signed in to — the account id,
    /// its email address and the token the service issued — in a single JSON file
    /// under the home folder.
    ///
    /// <para>The file holds nothing else. Every read checks each value, and a file
    /// that fails any check is treated as no sign-in at all. Writes and deletes go
    /// through a lock file beside it and are retried while the file is briefly in
    /// use on Windows.</para>
    /// </summary>
    public sealed class AccountStore
    {
        /// <summary>Every account token the service issues begins with this.</summary>
        public const string TokenPrefix = "kpa_";

        /// <summary>A file longer than this is not read as an account file.</summary>
        internal const int MaximumBytes = 4096;

        /// <summary>An email address cannot be any longer than this.</summary>
        public const int MaximumEmailLength = 254;

        // A token is 32 random bytes under one prefix, so a string of the right
        // length either decodes to that number of bytes or it is not one.
        private const int _tokenBytes = 32;

        private readonly static TimeSpan _lockWait = TimeSpan.FromMilliseconds(20);
        private const int _attempts = 5;
        private const int _lockAttempts = 250;

        // The HRESULTs reported for "a file in the way": -2147024816 is
        // 0x80070050, ERROR_FILE_EXISTS, and -2147024713 is 0x800700B7,
        // ERROR_ALREADY_EXISTS.
        private const int _fileExists = -2147024816;
        private const int _alreadyExists = -2147024713;

        public AccountStore(string home)
        {
            Path = QualeliaHome.AccountPath(home ?? throw new ArgumentNullException(nameof(home)));
        }

        /// <summary>The account file this store works on.</summary>
        public string Path { get; }

        /// <summary>Invoked in <see cref="Forget"/> after the decision to delete the file
        /// has been taken under the lock and before the file is deleted.</summary>
        internal Action? Deciding { get; init; }

        /// <summary>True for a value that looks like one this service issues — it
        /// begins with kpa_ and carries the 32 bytes that prefix is followed by.</summary>
        public static bool IsToken(string? token)
        {
            if (token is null || !token.StartsWith(TokenPrefix, StringComparison.Ordinal)) return false;

            var body = token.AsSpan(TokenPrefix.Length);
            Span<byte> bytes = stackalloc byte[34];
            return body.Length == Base64Url.GetEncodedLength(_tokenBytes)
                && Base64Url.TryDecodeFromChars(body, bytes, out int written)
                && written == _tokenBytes;
        }

        /// <summary>True for a value the service can route on — letters, digits, hyphen
        /// and underscore, between 1 and 64 characters.</summary>
        public static bool IsServiceValue(string? value)
        {
            ArgumentNullException.ThrowIfNull(value);
            return value.Length is > 0 and <= 64 && value.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_');
        }

        /// <summary>True for an address worth starting a sign-in as — shaped as
        /// one, without spaces or control characters, and no longer than one can be.</summary>
        public static bool IsEmail(string? email)
        {
            if (email is null or { Length: <= 2 or > MaximumEmailLength } || email.Any(c => char.IsWhiteSpace(c) || char.IsControl(c))) return false;

            int at = email.IndexOf('@', StringComparison.Ordinal);
            if (at < 1 || email.IndexOf('@', at + 1) >= 0) return false;

            var domain = email[(at + 1)..];

            return domain.Length >= 3 && domain.Contains('.', StringComparison.Ordinal) && domain[0] != '.' && domain[^1] != '.';
        }

        /// <summary>The account this install is signed in to, or null — no file, one
        /// that did not read, or one holding a value that fails its own check. A file
        /// moved aside by an earlier sign-out that never finished is restored first.</summary>
        public SignedInAccount? Read()
        {
            RecoverMovedAside();
            return ReadFrom(Path);
        }

        /// <summary>The account in the file exactly as it stands, without the
        /// recovery Read begins with.</summary>
        public SignedInAccount? ReadAsIs() => ReadFrom(Path);

        private static SignedInAccount? ReadFrom(string path)
        {
            byte[] document;
            try
            {
                var info = new FileInfo(path);
                if (!info.Exists || info.Length > MaximumBytes) return null;
                document = File.ReadAllBytes(path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return null;
            }

            try
            {
                using var parsed = JsonDocument.Parse(document);
                JsonElement root = parsed.RootElement;

                return root.ValueKind == JsonValueKind.Object
                    && TryString(root, "account", out string? accountId)
                    && Guid.TryParse(accountId, out _)
                    && TryString(root, "email", out string? email)
                    && IsEmail(email)
                    && TryString(root, "token", out string? token)
                    && IsToken(token)
                    && TryString(root, "issued_at", out string? issuedAt)
                    && DateTimeOffset.TryParse(issuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var issued)
                    ? new SignedInAccount(accountId!, email!, token!, issued)
                    : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the account to the file: the document is built complete in memory
        /// and then replaces the file under the lock. Throws for an account whose
        /// values are not ones the service issues.
        /// </summary>
        public void Save(SignedInAccount account)
        {
            ArgumentNullException.ThrowIfNull(account);
            if (!Guid.TryParse(account.AccountId, out _) || !IsEmail(account.Email)
                || !IsToken(account.Token))
            {
                throw new ArgumentException("not a sign-in the service issues", nameof(account));
            }

            byte[] contents;
            using (var body = new MemoryStream())
            using (var writer = new Utf8JsonWriter(body, new JsonWriterOptions { Indented = true }))
            {

                writer.WriteStartObject();
                writer.WriteString("account", account.AccountId);
                writer.WriteString("email", account.Email);
                writer.WriteString("token", account.Token);
                writer.WriteString("issued_at", account.IssuedAt.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture));
                writer.WriteEndObject();
                writer.Flush();
                contents = body.ToArray();
            }

            using var held = Lock();
            Retrying(() => HomeFiles.Replace(Path, contents));
        }

        /// <summary>
        /// Removes this install's sign-in.
        ///
        /// <para>When a token is passed, the file is deleted only if, reread under the
        /// lock, it still holds that token — a sign-in stored after the caller decided
        /// is not deleted on the strength of the earlier reading.</para>
        ///
        /// <para>Returns false when there was no file, the file no longer holds the
        /// token, or it could not be removed.</para>
        /// </summary>
        public bool Forget(string? token = null)
        {
            try
            {
                if (!File.Exists(Path)) return false;

                using var held = Lock();

                if (!File.Exists(Path) || token is not null && !string.Equals(ReadFrom(Path)?.Token, token, StringComparison.Ordinal)) return false;

                Deciding?.Invoke();
                Retrying(() => HomeFiles.Delete(Path));
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }

        private FileStream Lock()
        {
            HomeFiles.CreateOwnerOnlyFolder(System.IO.Path.GetDirectoryName(Path)!);

            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return HomeFiles.Hold(Path + ".lock");
                }
                catch (IOException) when (attempt < _lockAttempts)
                {
                    Thread.Sleep(_lockWait);
                }
            }
        }

        /// <summary>
        /// When the account file is missing but copies moved aside as
        /// "account.*.forgetting" remain in its folder, puts the newest back in
        /// place under the lock and deletes the rest. Failures are ignored.
        /// </summary>
        private void RecoverMovedAside()
        {
            try
            {
                string folder = System.IO.Path.GetDirectoryName(Path)!;

                if (File.Exists(Path) || !Directory.Exists(folder)) return;

                var moved = Directory.GetFiles(folder, System.IO.Path.GetFileName(Path) + ".*.forgetting")
                    .OrderByDescending(File.GetLastWriteTimeUtc)
                    .ToList();

                if (moved.Count == 0) return;

                using var held = Lock();

                if (!File.Exists(Path))
                {
                    HomeFiles.MoveWithoutReplacing(moved[0], Path);
                    moved.RemoveAt(0);
                }

                foreach (string goner in moved) HomeFiles.Delete(goner);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }

        /// <summary>Retries a replacement or a delete on Windows while it fails in a way
        /// that can pass, waiting a little longer each time.</summary>
        private static void Retrying(Action change)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    change();
                    return;
                }
                catch (Exception ex) when (attempt < _attempts && OperatingSystem.IsWindows() && IsMomentary(ex))
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(50 * attempt));
                }
            }
        }

        /// <summary>Whether retrying is worth it: an I/O failure other than a missing
        /// file or folder or a file already in the way, or a refused access.</summary>
        private static bool IsMomentary(Exception ex) => ex switch
        {
            FileNotFoundException or DirectoryNotFoundException => false,
            IOException io => io.HResult is not (_fileExists or _alreadyExists),
            UnauthorizedAccessException => true,
            _ => false,
        };

        private static bool TryString(JsonElement root, string name, out string value)
        {
            value = string.Empty;

            return root.TryGetProperty(name, out var element)
                && element.ValueKind == JsonValueKind.String
                && (value = element.GetString()!) is not null;
        }
    }
}
