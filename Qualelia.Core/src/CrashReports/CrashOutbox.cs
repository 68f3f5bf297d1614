/*
 * Holds crash reports on disk, one JSON file per report identity, until they are delivered,
 * together with a marker file that shows whether the last run ended cleanly. Add merges a report
 * into its identity's file, and then Tidy prunes by age, count and total size. Waiting prunes the
 * same way and returns what is left. MarkRunning writes the marker at start and ClearRunning
 * removes it on a clean exit. TakeEndedRun turns a leftover marker from the same build into a
 * report. Every public call runs under one lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Qualelia.Core.CrashReports;

/// <summary>
/// Reports that have not been sent yet, kept where the next launch can find them.
///
/// Calls that collide are serialised inside the process, files are only ever replaced whole,
/// and anything unreadable is discarded rather than half-acted-on. File-system failures are
/// reported as <c>false</c>, an empty list or <c>null</c> rather than thrown.
/// </summary>
public sealed class CrashOutbox
{
    /// <summary>Most reports kept at once.</summary>
    public const int MaximumReports = 20;

    /// <summary>Most bytes all kept reports may take together.</summary>
    public const int MaximumBytes = 256 * 1024;

    /// <summary>An older report has long stopped saying anything about this build.</summary>
    public const int MaximumDays = 30;

    /// <summary>The marker left while a copy is running. Exposed so tests reach the same file.</summary>
    public const string RunMarkerName = "running";

    /// <summary>Longer than any real marker, so a stray file in the folder is not parsed like one.</summary>
    private const int _markerBytes = 128;

    /// <summary>Largest file read as a report; anything bigger is not one of ours.</summary>
    private const int _maximumReportFileBytes = CrashScrubber.MaximumBytes;

    /// <summary>
    /// Only files with this extension are listed as reports, so the marker, which has no extension,
    /// is never read as one.
    /// </summary>
    private const string _extension = ".json";

    /// <summary>
    /// Stamps file write times, fixes the marker's start time and sets today's date for expiry. The
    /// constructor falls back to the system clock.
    /// </summary>
    private readonly TimeProvider _clock;
    /// <summary>
    /// Serialises calls within this process only. Another process using the same folder is not held
    /// off by it.
    /// </summary>
    private readonly Lock _gate = new();

    public CrashOutbox(string folder, TimeProvider? clock = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);
        // Resolved once here, so a later change of working directory does not move the folder.
        Folder = Path.GetFullPath(folder);
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>The directory reports wait in.</summary>
    public string Folder { get; }

    /// <summary>
    /// Puts a report aside, merging it with a held one of the same identity — which is what keeps
    /// a loop that fires hundreds of times from producing hundreds of files.
    ///
    /// A report that cannot be written is dropped. True when it is now awaiting delivery.
    /// </summary>
    public bool Add(CrashReport report)
    {
        ArgumentNullException.ThrowIfNull(report);

        lock (_gate)
        {
            try
            {
                CreateFolder();
                string path = PathOf(report.Identity);
                // An unreadable or oversized held file reads as null, so it is treated as absent
                // and overwritten by the new report.
                CrashReport? held = Read(path);
                CrashReport merged = held is null ? report : CrashScrubber.Merge(held, report);
                HomeFiles.Replace(path, merged.Json.Span);

                // By the injected clock, so the ordering below is judged by the same clock.
                File.SetLastWriteTimeUtc(path, _clock.GetUtcNow().UtcDateTime);
                // The identity just written is passed as keep, so pruning for count or size never
                // deletes the report being added. The list that Tidy returns is not needed here.
                Tidy(report.Identity);
                return true;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // Failures anywhere from creating the folder to pruning land here, so true means
                // both the write and the pruning finished.
                return false;
            }
        }
    }

    /// <summary>Every report still awaiting delivery, oldest first. Empty when there is none.</summary>
    public IReadOnlyList<CrashReport> Waiting()
    {
        lock (_gate)
        {
            try
            {
                // Waiting prunes before it returns, so it can delete files as well as list them.
                return Tidy();
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                return Array.Empty<CrashReport>();
            }
        }
    }

    /// <summary>
    /// Stops waiting for one report once it has been delivered. The held file is removed only
    /// while it is still exactly that report; taking one not held is a no-op.
    /// </summary>
    public bool Remove(CrashReport report)
    {
        ArgumentNullException.ThrowIfNull(report);

        lock (_gate)
        {
            try
            {
                string path = PathOf(report.Identity);
                CrashReport? held = Read(path);
                // Comparing all the bytes means that if another Add merged into this identity
                // after the report was read for sending, the newer file differs and is kept to be
                // sent later.
                if (held is not null && held.Json.Span.SequenceEqual(report.Json.Span))
                {
                    HomeFiles.Delete(path);
                }

                // True also when nothing was held or the held bytes differed. False comes only
                // from a file-system failure.
                return true;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Removes every waiting report — the person's answer to a screen that offers it.
    /// </summary>
    public bool Clear()
    {
        lock (_gate)
        {
            try
            {
                // A folder that is missing already means nothing waits, so it counts as cleared.
                if (Directory.Exists(Folder))
                {
                    foreach (string path in Directory.GetFiles(Folder, "*" + _extension))
                    {
                        HomeFiles.Delete(path);
                    }
                }

                return true;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Leaves the marker a running copy cleans up after itself.
    /// </summary>
    public bool MarkRunning()
    {
        lock (_gate)
        {
            try
            {
                // The marker lives in the report folder, which may not exist yet.
                CreateFolder();

                // The version leads so the next start can tell which build left the marker; the
                // time is written in round-trip form with the invariant culture.
                string marker = CoreInfo.Version + ' '
                    + _clock.GetUtcNow().ToString("O", CultureInfo.InvariantCulture);
                // Written whole through HomeFiles.Replace, so a later start reads either the old
                // marker or the complete new one.
                HomeFiles.Replace(MarkerPath, Encoding.UTF8.GetBytes(marker));
                return true;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    /// <summary>Takes the mark down: the copy ended cleanly and says so at the end.</summary>
    public bool ClearRunning()
    {
        lock (_gate)
        {
            try
            {
                HomeFiles.Delete(MarkerPath);
                return true;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // Still a success when there is no mark left to remove.
                return !File.Exists(MarkerPath);
            }
        }
    }

    /// <summary>
    /// Reads and removes a mark a copy left behind, returning the report that stands for the end
    /// nobody is here to write about — or <c>null</c> when the last copy ended cleanly.
    ///
    /// Only a mark left by this same build is reported: an ending before an update is not
    /// blamed on the new build.
    /// </summary>
    public CrashReport? TakeEndedRun()
    {
        lock (_gate)
        {
            try
            {
                FileInfo info = new(MarkerPath);
                if (!info.Exists)
                {
                    return null;
                }

                // A file larger than any marker of ours is not read, only removed.
                string marker = info.Length is > 0 and <= _markerBytes
                    ? File.ReadAllText(MarkerPath, Encoding.UTF8)
                    : string.Empty;
                // Deleted before it is parsed, so a marker is acted on at most once, and a
                // malformed or foreign one does not stay behind to be read at every start.
                HomeFiles.Delete(MarkerPath);

                // An empty or malformed marker, or one from another build, yields no report.
                string[] words = marker.Split(' ');
                // Exactly two space-separated words must be present. A marker with a third word,
                // or with only one, fails the pattern before any version or time is compared.
                if (words is not [var writer, var written]
                    || writer != CoreInfo.Version || !DateTimeOffset.TryParseExact(
                        written, "O", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out DateTimeOffset startedAt))
                {
                    return null;
                }

                // The start time recorded in the marker becomes the report's At. Uptime and screen
                // are not known for such a run, so both are null.
                return CrashScrubber.EndedUnexpectedly(new CrashContext(startedAt, null, null));
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // If the marker could be read but not deleted, no report is made now and the same
                // marker is tried again on the next call.
                return null;
            }
        }
    }

    private string MarkerPath => Path.Combine(Folder, RunMarkerName);

    /// <summary>
    /// Drops unreadable, misnamed and expired reports, then the oldest until the count and size
    /// limits hold; returns what is left, oldest first.
    /// </summary>
    private List<CrashReport> Tidy(string? keep = null)
    {
        if (!Directory.Exists(Folder))
        {
            // No reports held is a valid state, never a fault.
            return [];
        }

        // By the same clock reports were stamped with.
        DateOnly oldest = DateOnly.FromDateTime(_clock.GetUtcNow().UtcDateTime)
            .AddDays(-MaximumDays);

        // Each readable report with its path and its write time. Write time alone decides which
        // reports are oldest for pruning, while OccurredOn decides only expiry.
        List<(CrashReport Report, string Path, DateTime Modified)> held = new();
        foreach (string path in Directory.GetFiles(Folder, "*" + _extension))
        {
            CrashReport? report = Read(path);
            // For example, if today's UTC date is D, a report whose OccurredOn is D minus 30 days
            // is kept and one from D minus 31 is deleted. A file named a.json that holds identity
            // b is deleted too.
            if (report is not null && Path.GetFileNameWithoutExtension(path) == report.Identity && report.OccurredOn >= oldest)
            {
                held.Add((report, path, File.GetLastWriteTimeUtc(path)));
            }
            else
            {
                // Unreadable, named as something it is not, or expired: nothing of it is kept.
                HomeFiles.Delete(path);
            }
        }

        // Ties on write time are broken by ordinal path, so equal times still give one fixed order
        // and pruning picks the same files every time.
        held.Sort((first, second) =>
            first.Modified != second.Modified ? first.Modified.CompareTo(second.Modified)
            : string.CompareOrdinal(first.Path, second.Path));

        // Oldest go first until both limits hold; the report just added is never dropped.
        int totalBytes = held.Sum(each => each.Report.Json.Length);
        // The list is copied first because entries are removed from held inside the loop, and the
        // kept identity is left out of the copy.
        foreach ((CrashReport Report, string Path, DateTime Modified) entry in held
            .Where(entry => entry.Report.Identity != keep).ToList())
        {
            // Both limits are checked again before each deletion. With 22 reports of 1 KB each,
            // the size limit already holds, so exactly the two oldest are deleted and 20 remain.
            if (held.Count <= MaximumReports && totalBytes <= MaximumBytes)
            {
                break;
            }

            HomeFiles.Delete(entry.Path);
            totalBytes -= entry.Report.Json.Length;
            held.Remove(entry);
        }

        // The survivors keep the oldest-first order, which Waiting passes straight to its caller.
        return held.Select(entry => entry.Report).ToList();
    }

    /// <summary>
    /// One held report, read in full; an oversized, corrupt or foreign file is discarded rather
    /// than mistaken for a report.
    /// </summary>
    private static CrashReport? Read(string path)
    {
        try
        {
            FileInfo info = new(path);
            // The length is checked before reading, so a file over 16384 bytes is never loaded
            // into memory.
            if (!info.Exists || info.Length > _maximumReportFileBytes)
            {
                // Longer than any report of ours: not ours at all.
                return null;
            }

            // CrashScrubber.TryRead decides whether the bytes form a report. Failures other than a
            // vanished file propagate to the public method's catch.
            return CrashScrubber.TryRead(File.ReadAllBytes(path), out CrashReport? report) ? report : null;
        }
        catch (FileNotFoundException)
        {
            // Gone between the folder being listed and this file being read.
            return null;
        }
    }

    /// <summary>
    /// The file name is the identity plus .json, which is why Tidy can require the two to agree.
    /// </summary>
    private string PathOf(string identity) => Path.Combine(Folder, identity + _extension);

    private void CreateFolder() => HomeFiles.CreateOwnerOnlyFolder(Folder);
}
