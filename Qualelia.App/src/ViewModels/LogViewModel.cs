/*
 * The activity log screen: the audit log read through AuditHistory (AuditReader and the chain
 * verified with it), newest first, one LogRow a request, a day header where a day begins, filtered
 * by who asked or how it ended. The latest lines show until Show all; Check Log Integrity verifies
 * the chain through AuditChainVerifier and says whether every line is what was written; Copy latest
 * hash copies the last line's hash, which someone keeping the log can compare later.
 */
using System.Globalization;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.Core.Audit;

namespace Qualelia.App.ViewModels;

/// <summary>The activity log.</summary>
internal sealed partial class LogViewModel : ObservableObject
{
    /// <summary>How many of the latest lines show before Show all.</summary>
    internal const int Latest = 200;

    private readonly Func<AuditCheckpointKey?> _checkpoints;
    private readonly ClipboardCountdown? _clipboard;
    private readonly TimeProvider _clock;
    private AuditHistory _history = new(AuditReadKind.Missing, string.Empty);
    private bool _whole;

    /// <param name="path">The audit log file.</param>
    /// <param name="checkpoints">The vault's checkpoint key, when it has one, to vouch for lines.</param>
    internal LogViewModel(string path, Func<AuditCheckpointKey?>? checkpoints = null, ClipboardCountdown? clipboard = null, TimeProvider? clock = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        Path = path;
        _checkpoints = checkpoints ?? (() => null);
        _clipboard = clipboard;
        _clock = clock ?? TimeProvider.System;
        Refresh();
    }

    internal string Path { get; }

    internal IReadOnlyList<LogFilter> Filters { get; } = Enum.GetValues<LogFilter>();

    [ObservableProperty]
    internal partial LogFilter Filter { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty), nameof(EmptyText))]
    internal partial IReadOnlyList<LogRow> Rows { get; private set; } = [];

    [ObservableProperty]
    internal partial LogRow? Selected { get; set; }

    internal bool IsEmpty => Rows.Count == 0;

    internal string EmptyText => _history.Total == 0 ? Strings.NoActivityYet : Strings.NothingInThisLogMatchesThisFilter;

    /// <summary>Whether older lines are held back; Show all brings them.</summary>
    [ObservableProperty]
    internal partial bool OffersShowAll { get; private set; }

    /// <summary>What reading the log came to, where it is worth a word: a line that did not read, a file that did not.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotice))]
    internal partial string? Notice { get; private set; }

    internal bool HasNotice => Notice is not null;

    /// <summary>What Check Log Integrity found, once asked.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasIntegrity))]
    internal partial string? Integrity { get; private set; }

    internal bool HasIntegrity => Integrity is not null;

    /// <summary>Whether the last check found every line as written.</summary>
    [ObservableProperty]
    internal partial bool IsIntact { get; private set; }

    /// <summary>The lines the check found changed, for its list.</summary>
    [ObservableProperty]
    internal partial IReadOnlyList<string> Findings { get; private set; } = [];

    partial void OnFilterChanged(LogFilter value) => Show();

    /// <summary>Reads the log again.</summary>
    [RelayCommand]
    internal void Refresh()
    {
        _history = AuditHistory.Read(Path, _checkpoints());
        Notice = _history.Kind switch
        {
            AuditReadKind.Unreadable => _history.Error,
            _ when _history.Unreadable == 1 => Strings.OneLineOfThisLogCouldNotBeRead,
            _ when _history.Unreadable > 1 => $"{_history.Unreadable} lines of this log could not be read.",
            _ => null,
        };
        Show();
    }

    /// <summary>Verifies the log's chain: whether every line is what was written there.</summary>
    [RelayCommand]
    private void Verify()
    {
        Refresh();
        // The read verified the chain and kept the report; one that returned early (no log, an unreadable one, no chain yet) kept none.
        var report = _history.Report ?? AuditChainVerifier.Verify(Path, null, _checkpoints());
        var breaks = report.Findings.Where(finding => finding.IsBreak).ToList();
        IsIntact = report.Verdict is AuditChainVerdict.Intact or AuditChainVerdict.Empty;
        Findings = [.. breaks.Select(finding => $"Line {finding.Line}: {Fault(finding.Fault)}")];
        Integrity = report.Verdict switch
        {
            AuditChainVerdict.Empty => Strings.ActivityCheckedNoRecordsYet,
            AuditChainVerdict.Intact => $"The log is intact: all {_history.Total} records are as they were written.",
            AuditChainVerdict.Unreadable => report.Error,
            _ when breaks.Count == 1 => Strings.ActivityCheckedOneRecordWasEdited,
            _ => $"{breaks.Count} records are not as they were written.",
        };
    }

    /// <summary>Copies the hash of the log's last line.</summary>
    [RelayCommand]
    private async Task CopyHash()
    {
        if (_clipboard is not null && LatestHash() is { } hash)
            await _clipboard.CopyPlainAsync(hash, "the latest hash");
    }

    [RelayCommand]
    private void ShowWholeLog()
    {
        _whole = true;
        Show();
    }

    /// <summary>The hash the log's last line ends its chain with.</summary>
    internal string? LatestHash()
    {
        if (!File.Exists(Path))
            return null;
        var last = File.ReadLines(Path).LastOrDefault(line => line.Length > 0);
        try
        {
            using var line = JsonDocument.Parse(last ?? string.Empty);
            return line.RootElement.TryGetProperty("hash", out var hash) ? hash.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private void Show()
    {
        var kept = _history.Entries.Reverse().Where(Passes).ToList();
        OffersShowAll = !_whole && kept.Count > Latest;
        var today = _clock.GetLocalNow().Date;
        var rows = new List<LogRow>();
        DateTime? day = null;
        foreach (var entry in _whole ? kept : kept.Take(Latest))
        {
            var row = LogRow.Of(entry) with
            {
                Edited = _history.Edited.Contains(entry.Line),
                CannotVouch = _history.Unverified.Contains(entry.Line),
            };
            var date = row.At?.ToLocalTime().Date;
            if (rows.Count == 0 || date != day)
            {
                row = row with { DayHeader = date is not { } at ? Strings.LogDayUndated
                    : at == today ? Strings.LogDayToday
                    : at == today.AddDays(-1) ? Strings.LogDayYesterday
                    : at.ToString("D", CultureInfo.CurrentCulture) };
            }

            day = date;
            rows.Add(row);
        }

        Rows = rows;
    }

    private bool Passes(AuditEntry entry) => Filter switch
    {
        LogFilter.Agents => entry.Tool != AuditTools.Browser && entry.Client is not null,
        LogFilter.Browser => entry.Tool == AuditTools.Browser,
        LogFilter.You => entry.Client is null,
        LogFilter.Denied => entry.Decision == AuditDecision.Denied,
        _ => true,
    };

    private static string Fault(AuditChainFault fault) => fault switch
    {
        AuditChainFault.Altered => "changed after it was written",
        AuditChainFault.Unlinked => "does not follow the line before it",
        AuditChainFault.SequenceGap => "lines are missing before it",
        AuditChainFault.Torn => "cut short",
        AuditChainFault.Restarted => "the chain starts again here",
        _ => fault.ToString(),
    };
}
