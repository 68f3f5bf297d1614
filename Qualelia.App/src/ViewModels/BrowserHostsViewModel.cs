/*
 * Turns the browser states read from BrowserHosts into rows for a settings panel and sends each
 * user toggle back to it. Every change goes through Change or ReplaceCommand, then Said writes one
 * plain-sentence Message and re-reads all rows so the list shows the new state. With no
 * BrowserHosts, the commands stay disabled, Rows is empty and UnavailableText gives the reason.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core.Browser;

namespace Qualelia.App.ViewModels;

// The decision lives in Qualelia.Core.Browser; this only shows it.
internal sealed partial class BrowserHostsViewModel : ObservableObject
{
    private readonly BrowserHosts _hosts;

    internal BrowserHostsViewModel(BrowserHosts hosts, string unavailable)
    {
        _hosts = hosts;
        // Trailing periods of the reason are trimmed so the sentence ends with exactly one, e.g.
        // "Denied." becomes "qualelia can't be set up in browsers: Denied.".
        UnavailableText = hosts is null
                              ? $"qualelia can't be set up in browsers: {unavailable.TrimEnd('.')}."
                              : string.Empty;
        ChangeCommand = new RelayCommand<BrowserHostRow>(Change, row => row is not null && _hosts is not null);
        CancelReplaceCommand = new RelayCommand<BrowserHostRow>(row => row.IsConfirmingReplace = false, row => row is not null);
        // ReplaceCommand calls TurnOn directly, skipping the confirmation step, and is only
        // enabled for rows that replace another program.
        ReplaceCommand = new RelayCommand<BrowserHostRow>(TurnOn, row => row is { ReplacesAnother: true } && _hosts is not null);
        Rows = Read();
        // The panel starts open only when at least one row needs attention.
        IsOpen = Rows.Any(row => row.NeedsAttention);
    }

    // Collapsed by default. The menu stays quiet when there is nothing to say and opens on its own when a browser must be watched.
    [ObservableProperty] internal partial bool IsOpen { get; set; }

    internal RelayCommand<BrowserHostRow> ChangeCommand { get; }

    internal RelayCommand<BrowserHostRow> CancelReplaceCommand { get; }

    internal RelayCommand<BrowserHostRow> ReplaceCommand { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SharedText), nameof(HasSharedText))]
    internal partial IReadOnlyList<BrowserHostRow> Rows { get; private set; }

    internal bool IsAvailable => _hosts is not null;

    internal string UnavailableText { get; }

    internal string SharedText
    {
        get
        {
            // Each sharing group gives one sentence; the browser is sorted together with its
            // partners so every row in the group builds the same string, and Distinct keeps one
            // copy, e.g. A sharing [B] and B sharing [A] both give "A and B read one setting...".
            return string.Join(
                " ",
                Rows.Where(row => row.SharesWith.Count > 0)
                    .Select(row => Names(row.SharesWith.Append(row.Browser).Order())
                                 + " read one setting, so they turn on and off together.")
                    .Distinct(System.StringComparer.Ordinal));
        }
    }

    internal bool HasSharedText => SharedText.Length > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    internal partial string Message { get; private set; } = string.Empty;

    internal bool HasMessage => Message.Length > 0;

    private void Change(BrowserHostRow row)
    {
        if (row is null || _hosts is null) return;

        // A row that is on is turned off at once; turning on first sets IsConfirmingReplace,
        // changing nothing, when it would replace another program.
        if (row.IsOn)
        {
            Said(_hosts.TurnOff(row.Browser), "off");
        }
        else if (row.ReplacesAnother)
        {
            row.IsConfirmingReplace = true;
        }
        else
        {
            TurnOn(row);
        }
    }

    private void TurnOn(BrowserHostRow row) => Said(_hosts!.TurnOn(row.Browser), "on");

    private void Said(HostChange change, string word)
    {
        var browser = change.Browser;
        // Single throws unless the changed browser has exactly one row; sharing is taken from Rows
        // before they are refreshed.
        var sharing = Rows.Single(row => row.Browser == browser).SharesWith;
        var note = sharing.Count switch
        {
            0 => string.Empty,
            1 => $" {sharing[0]} reads the same setting, so it is {word} too.",
            _ => $" {Names(sharing)} read the same setting, so they are {word} too."
        };
        // LeftOther and Failed leave out the sharing note; any outcome not listed reads as
        // already on or off.
        Message = change?.Outcome switch
        {
            HostOutcome.On when change.Replaced is { } other
                => $"{browser} now starts qualelia at {_hosts!.Program}, in place of {other}.{note}",
            HostOutcome.On => $"{browser} now starts qualelia at {_hosts!.Program}.{note}",
            HostOutcome.Off => $"{browser} no longer starts qualelia.{note}",
            HostOutcome.LeftOther => $"{browser} starts another program, {change.Replaced}, which qualelia leaves as it is.",
            HostOutcome.Failed => $"{browser} was not turned {word}: {change.Reason?.TrimEnd('.')}. Try again.",
            _ => $"{browser} is already {word}."
        };
        // A fresh read shows the change in sharing browsers too and raises the SharedText
        // notifications.
        Rows = Read();
    }

    /// <summary>
    /// Three browsers give "A and B and C".
    /// </summary>
    private static string Names(IEnumerable<HostBrowser> browsers) => string.Join(" and ", browsers);

    private IReadOnlyList<BrowserHostRow> Read()
    {
        return _hosts is null
                   ? []
                   : [.. _hosts.Read().Select(status => new BrowserHostRow(status))];
    }
}
