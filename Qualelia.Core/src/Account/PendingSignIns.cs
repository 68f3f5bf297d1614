/*
 * Keeps the sign-ins that were started but not finished as a JSON array in one file, at most eight
 * of them. Each change goes through Change, which takes a lock file, rereads the file, drops
 * sign-ins more than a minute past expiry, applies the caller's edit and writes the whole list
 * back, or deletes the file when nothing is left. Find reads without the lock but uses the same
 * expiry filter. A file that is missing, too large or does not parse reads as empty, and a
 * malformed entry is skipped without discarding the rest.
 */
using System;
using System.Buffers.Text;
using System.Collections;
using System.Collections.Generic;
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
    /// <summary>The sign-ins this install has started and not finished, kept in one
    /// file under the home folder so every part of the program sees all of them.</summary>
    public sealed class PendingSignIns
    {
        /// <summary>The most sign-ins kept at once, so the file cannot grow without bound.</summary>
        internal const int MaximumKept = 8;

        /// <summary>
        /// A file larger than this many bytes is read as holding no sign-ins.
        /// </summary>
        internal const int MaximumBytes = 8192;

        private readonly TimeProvider _clock;
        /// <summary>
        /// A sign-in is still found and kept until its expiry time plus this minute has passed.
        /// </summary>
        private readonly static TimeSpan _collectGrace = TimeSpan.FromMinutes(1);
        private readonly static TimeSpan _lockWait = TimeSpan.FromMilliseconds(20);
        /// <summary>
        /// With the 20 ms wait, 250 attempts give up after about five seconds, and the last
        /// IOException then escapes Lock.
        /// </summary>
        private const int _lockAttempts = 250;

        public PendingSignIns(string home, TimeProvider clock)
        {
            _clock = clock ?? throw new ArgumentNullException(nameof(clock));
            Path = QualeliaHome.PendingSignInsPath(home ?? throw new ArgumentNullException(nameof(home)));
        }

        public string Path { get; }

        /// <summary>
        /// Matches the id exactly by ordinal comparison and returns null when no live sign-in has
        /// it, including one more than a minute past expiry.
        /// </summary>
        public LoginStarted? Find(string id)
        {
            ArgumentNullException.ThrowIfNull(id);

            return Live(ReadFile()).FirstOrDefault(login => string.Equals(login.Id, id, StringComparison.Ordinal));
        }

        /// <summary>Keeps a sign-in the service issued, replacing one with the same id,
        /// dropping the oldest so that at most eight are kept, and forgetting the ones
        /// that have expired. Returns false when the file could not be changed.</summary>
        public bool Add(LoginStarted login)
        {
            ArgumentNullException.ThrowIfNull(login);

            // List order is the order of adding. With eight kept and a new id, the other eight are
            // cut to their last seven, so the first one added is dropped and the new one goes at
            // the end. Adding an id that is already kept moves it to the end.
            return Change(kept => [.. kept.Where(other => other.Id != login.Id).TakeLast(MaximumKept - 1), login]);
        }

        /// <summary>Removes the sign-in named, and returns whether it was among the
        /// sign-ins kept.</summary>
        public bool Remove(string id)
        {
            ArgumentNullException.ThrowIfNull(id);

            bool removed = false;

            // The flag is set inside the edit, so it reflects the list read under the lock after
            // expired entries are dropped. A sign-in already past the grace minute counts as not
            // kept.
            Change(kept =>
            {
                removed = kept.Any(login => login.Id == id);

                return [.. kept.Where(login => login.Id != id)];
            });

            return removed;
        }

        private IEnumerable<LoginStarted> Live(IEnumerable<LoginStarted> logins)
        {
            DateTimeOffset now = _clock.GetUtcNow();

            // With the one-minute grace, a sign-in that expired 30 seconds ago still passes, and
            // one that expired 90 seconds ago does not.
            return logins.Where(login => login.ExpiresAt + _collectGrace > now);
        }

        private bool Change(Func<IReadOnlyList<LoginStarted>, IReadOnlyList<LoginStarted>> change)
        {
            try
            {
                using var held = Lock();

                // Rereading under the lock keeps changes other processes made since any earlier
                // read. A file that fails to read counts as empty here, so the edit starts from
                // nothing and its result replaces that file.
                var kept = change([.. Live(ReadFile())]);

                // An empty result removes the file instead of writing an empty array.
                if (kept.Count == 0)
                {
                    if (File.Exists(Path)) HomeFiles.Delete(Path);
                    return true;
                }

                HomeFiles.Replace(Path, Write(kept));
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }

        private static byte[] Write(IReadOnlyList<LoginStarted> logins)
        {
            using var body = new MemoryStream();
            using (var writer = new Utf8JsonWriter(body, new JsonWriterOptions { Indented = true }))
            {
                writer.WriteStartObject();
                writer.WriteStartArray("pending");

                foreach (var login in logins)
                {
                    writer.WriteStartObject();
                    writer.WriteString("id", login.Id);
                    writer.WriteString("poll", login.Poll);
                    writer.WriteString("code", login.Code);
                    // Expiry is written in UTC with milliseconds, and ReadFile parses it back with
                    // the invariant culture.
                    writer.WriteString("expires_at", login.ExpiresAt.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
                    writer.WriteEndObject();
                }

                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            return body.ToArray();
        }

        private List<LoginStarted> ReadFile()
        {
            byte[] document;
            try
            {
                var info = new FileInfo(Path);
                if (!info.Exists || info.Length > MaximumBytes) return [];
                document = File.ReadAllBytes(Path);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return [];
            }

            try
            {
                using var parsed = JsonDocument.Parse(document);

                if (parsed.RootElement.ValueKind != JsonValueKind.Object
                    || !parsed.RootElement.TryGetProperty("pending", out var pending)
                    || pending.ValueKind != JsonValueKind.Array) return [];

                var logins = new List<LoginStarted>();
                foreach (var element in pending.EnumerateArray())
                {
                    if (element.ValueKind != JsonValueKind.Object) continue;

                    string? signInId = Text(element, "id");
                    // The id and poll values must pass IsServiceValue (1 to 64 letters, digits,
                    // hyphens or underscores). The code only has to be a string. expires_at must
                    // parse, and a value with no offset is taken as UTC.
                    if (signInId is not null && AccountStore.IsServiceValue(signInId)
                        && Text(element, "poll") is { } poll && AccountStore.IsServiceValue(poll)
                        && Text(element, "code") is { } code
                        && Text(element, "expires_at") is { } expiresAt
                        && DateTimeOffset.TryParse(expiresAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var expires))
                        logins.Add(new(signInId, poll, code, expires));
                }

                return logins;
            }
            catch (JsonException)
            {
                return [];
            }
        }

        private static string? Text(JsonElement element, string name) =>
            element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

        /// <summary>
        /// Creates the owner-only folder first, then holds the lock file beside the pending file.
        /// The returned stream is the lock and stays held until it is disposed.
        /// </summary>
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
    }
}
