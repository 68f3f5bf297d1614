/*
 * Share links: the settings list of links this vault sent (SharingView), and, in
 * SharingViewModel.Dialog.cs, the dialog that makes one (ShareDialogView). The list reads the
 * vault's records through ShareService, asks the server how each stands on Check status, and
 * revokes a row after asking. Sentence and TtlInWords are the wording helpers the account and
 * share screens share.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.Core;
using Qualelia.Core.Sharing;

namespace Qualelia.App.ViewModels;

/// <summary>The share links this vault made, or the dialog making one.</summary>
internal sealed partial class SharingViewModel : ObservableObject
{
    private readonly ShareService _service;
    private readonly Vault _vault;
    private readonly TimeProvider _clock;
    /// <summary>Saves the vault after its share records changed.</summary>
    private readonly Action _save;
    /// <summary>
    /// Rows keep only a share's id, so Check status and revoke look up the full record here; Load
    /// fills this map and the Shares list together, and a successful revoke removes from both.
    /// </summary>
    private readonly Dictionary<string, ShareInfo> _sent = new(StringComparer.Ordinal);

    /// <summary>The list of sent links (Settings, Share links).</summary>
    internal SharingViewModel(ShareService service, Vault vault, TimeProvider clock, Action save)
    {
        ArgumentNullException.ThrowIfNull(service);
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(save);
        _service = service;
        _vault = vault;
        _clock = clock;
        _save = save;
        CheckStatusCommand = new AsyncRelayCommand(CheckStatusAsync);
        // A row is changed by swapping in an edited copy at the same index. The list then sees a
        // replacement and redraws that row into its confirm state.
        AskRevokeCommand = new RelayCommand<SharingRow>(row => Replace(row, r => r with { IsConfirming = true }));
        // Snapshots the confirming rows first, because Replace writes into Shares, and changing a
        // collection while enumerating it throws.
        CancelRevokeCommand = new RelayCommand(() => { foreach (var row in Shares.Where(r => r.IsConfirming).ToList()) Replace(row, r => r with { IsConfirming = false }); });
        ConfirmRevokeCommand = new AsyncRelayCommand<SharingRow>(RevokeAsync);
        // IsEmpty is computed from Count, so any add, remove, clear or replace raises its change.
        Shares.CollectionChanged += (_, _) => OnPropertyChanged(nameof(IsEmpty));
        // Runs for the dialog too, since its constructor chains to this one.
        Load();
    }

    internal ObservableCollection<SharingRow> Shares { get; } = [];

    internal bool IsEmpty => Shares.Count == 0;

    [ObservableProperty] internal partial string CheckedText { get; private set; } = Strings.NotCheckedYet;

    internal AsyncRelayCommand CheckStatusCommand { get; }
    internal AsyncRelayCommand RefreshCommand => CheckStatusCommand;
    internal RelayCommand<SharingRow> AskRevokeCommand { get; }
    internal RelayCommand<SharingRow> RevokeRowCommand => AskRevokeCommand;
    internal RelayCommand CancelRevokeCommand { get; }
    internal AsyncRelayCommand<SharingRow> ConfirmRevokeCommand { get; }

    /// <summary>A message from the Core as a sentence: capital first letter, closing full stop.</summary>
    internal static string Sentence(string message)
    {
        // Null or blank input gives an empty string; for example " link expired " becomes "Link
        // expired.", while "Gone!" keeps its own ending.
        var text = (message ?? string.Empty).Trim();
        if (text.Length == 0)
            return text;
        text = char.ToUpper(text[0], CultureInfo.CurrentCulture) + text[1..];
        return text[^1] is '.' or '!' or '?' ? text : text + ".";
    }

    /// <summary>A link's lifetime in words, e.g. "2 days".</summary>
    internal static IValueConverter TtlInWords { get; } =
        new FuncValueConverter<object?, string>(value => value is TimeSpan ttl ? UseText.ShareTimeLeft(ttl) : string.Empty);

    private void Load()
    {
        Shares.Clear();
        _sent.Clear();
        foreach (var info in ShareService.List(_vault))
        {
            _sent[info.Id] = info;
            // Each record starts as not checked and muted; it counts as opening only while its
            // expiry is still ahead of now.
            Shares.Add(Row(info, Strings.NotCheckedYet, ShareStatusTone.Muted, info.ExpiresAt > _clock.GetUtcNow()));
        }
    }

    private SharingRow Row(ShareInfo info, string status, ShareStatusTone tone, bool opens)
    {
        // An empty Field means the whole item was shared, so only the title shows.
        var what = info.Field.Length == 0 ? info.Title : info.Title + " · " + info.Field;
        var now = _clock.GetUtcNow();
        // A link with 3 views and an expiry two days ahead reads as ShareTerms(3, 2 days). A past
        // expiry shows the local expiry time in the short "g" format instead.
        var terms = info.ExpiresAt > now
            ? UseText.ShareTerms(info.Views, info.ExpiresAt - now)
            : string.Format(CultureInfo.CurrentCulture, Strings.ExpiredValue, info.ExpiresAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture));
        var detail = string.IsNullOrEmpty(info.Recipient) ? terms : info.Recipient + " · " + terms;
        return new SharingRow(info.Id, what, detail, status, tone, opens);
    }

    private async Task CheckStatusAsync()
    {
        // Works on a snapshot, because Replace writes into Shares between awaits. The server is
        // asked about one link at a time.
        foreach (var row in Shares.ToList())
        {
            if (!_sent.TryGetValue(row.Id, out var info))
                continue;
            var (status, failure) = await _service.StatusAsync(info, CancellationToken.None).ConfigureAwait(true);
            // On a failure or no status, the row gets the service's description and a muted tone,
            // and keeps its previous Opens. If the link exists, it shows the views left and the
            // joined receipt lines with an Ok tone. Otherwise it is described as gone and marked
            // as not opening.
            var updated = failure != ShareFailure.None || status is null
                ? Row(info, Sentence(_service.Describe(info, failure)), ShareStatusTone.Muted, row.Opens)
                : status.Exists
                    ? Row(info, UseText.ShareOpensWarning(status.ViewsLeft), ShareStatusTone.Ok, true) with { Receipt = string.Join("\n", UseText.ShareReceipt(status.Opens)) }
                    : Row(info, Sentence(_service.Describe(info, ShareFailure.Gone)), ShareStatusTone.Info, false);
            // Replace finds the row by id, so a row removed during the await is left alone.
            Replace(row, _ => updated);
        }
        CheckedText = string.Format(CultureInfo.CurrentCulture, "Checked {0:t}", _clock.GetLocalNow());
    }

    private async Task RevokeAsync(SharingRow? row)
    {
        if (row is null || !_sent.TryGetValue(row.Id, out var info))
            return;
        // On failure the row leaves its confirm state and shows the message in its Receipt;
        // nothing is saved.
        var (failure, message) = await _service.RevokeAsync(_vault, info, CancellationToken.None).ConfigureAwait(true);
        if (failure != ShareFailure.None)
        {
            Replace(row, r => r with { IsConfirming = false, Receipt = Sentence(message) });
            return;
        }
        _save();
        _sent.Remove(row.Id);
        // Looks the row up by id, because the row the command was given may since have been
        // replaced by an edited copy.
        Shares.Remove(Shares.First(r => r.Id == row.Id));
    }

    private void Replace(SharingRow? row, Func<SharingRow, SharingRow> change)
    {
        if (row is null)
            return;
        // When no row carries the id, the index is negative and nothing changes.
        var at = Shares.IndexOf(Shares.FirstOrDefault(r => r.Id == row.Id)!);
        if (at >= 0)
            Shares[at] = change(Shares[at]);
    }
}
