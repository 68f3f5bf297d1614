/*
 * Keeps the list of paired browsers current and lets each row be removed after an in-row
 * confirmation. Rows are read from AppAuthority at construction, reread whenever it raises
 * PairingsChanged, and reread after every removal. Dispose must be called to drop the event
 * subscription the constructor takes.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Session;
using Qualelia.App.Globalization;
using Qualelia.Core.Ownership;

namespace Qualelia.App.ViewModels;

/// <summary>The paired browsers, one row each: who is allowed to fill from this vault, and how to take that back.</summary>
internal sealed class BrowserFillViewModel : ObservableObject, IDisposable
{
    internal BrowserFillViewModel(AppAuthority authority, Action<Action> post = null)
    {
        ArgumentNullException.ThrowIfNull(authority);

        _authority = authority;
        // Without a post action, the reread runs at once on whichever thread raised
        // PairingsChanged. A caller can pass its own action to run the reread elsewhere.
        _post = post ?? (static run => run());
        // All three commands refuse a null row through their can-execute check, and their handlers
        // check again.
        AskRemoveCommand = new(static row => SetConfirming(row, true), static row => row is not null);
        CancelRemoveCommand = new(static row => SetConfirming(row, false), static row => row is not null);
        RemoveCommand = new(Remove, static row => row is not null);
        Rows = Read();
        authority.PairingsChanged += OnPairingsChanged;
    }

    internal RelayCommand<PairingItem> AskRemoveCommand { get; }
    /// <summary>
    /// HasRows and HasNoRows are notified only when the list reference actually changes.
    /// </summary>
    internal IReadOnlyList<PairingItem> Rows { get; private set { if (SetProperty(ref field, value)) { OnPropertyChanged(nameof(HasRows)); OnPropertyChanged(nameof(HasNoRows)); } } } = [];

    internal bool HasRows => Rows.Count > 0;
    internal bool HasNoRows => Rows.Count == 0;

    /// <summary>The outcome of the last change, in words: <see cref="string.Empty"/> until there has been one to report.</summary>
    internal string Message { get; private set { if (SetProperty(ref field, value)) OnPropertyChanged(nameof(HasMessage)); } } = string.Empty;

    internal bool HasMessage => Message.Length > 0;
    internal RelayCommand<PairingItem> CancelRemoveCommand { get; }
    internal RelayCommand<PairingItem> RemoveCommand { get; }

    public void Dispose() => _authority.PairingsChanged -= OnPairingsChanged;

    /// <summary>Rereads the pairings through the posting action whenever they change.</summary>
    private void OnPairingsChanged(object sender, EventArgs e)
        => _post(() => Rows = Read());

    /// <summary>Shows or hides the row's in-place confirmation of removal.</summary>
    private static void SetConfirming(PairingItem row, bool confirming)
    {
        if (row is not null)
        {
            row.IsConfirmingRemove = confirming;
        }
    }

    /// <summary>Removes the pairing and reports the outcome.</summary>
    private void Remove(PairingItem row)
    {
        if (row is null)
        {
            return;
        }

        var removal = _authority.RemovePairing(row.Name);
        // A failed removal trims trailing periods from the reason, so the sentence does not end in
        // a doubled period. A null reason leaves nothing after the colon.
        Message = removal.Removed
            ? $"Removed the pairing {row.Name}. That browser has to pair again before it can ask for anything."
            : $"The pairing {row.Name} was not removed: {removal.Reason?.TrimEnd('.')}. Try again.";
        // Rereads whatever the outcome. The new rows start with IsConfirmingRemove false, so any
        // open confirmation closes.
        Rows = Read();
    }

    private IReadOnlyList<PairingItem> Read()
    {
        return [.. _authority.Pairings()
            .Select(row => new PairingItem(row.Pairing.Id, row.Pairing.Identity.Browser, row.Pairing.Identity.Described, Used(row)))];
    }

    /// <summary>
    /// Prefers the moment of last use. A pairing that was never used shows its creation date
    /// instead, both in local time.
    /// </summary>
    private static string Used(PairingRow row)
        => row.LastUsed is { } used ? $"last used {PersonTime.Moment(used.ToLocalTime())}" : $"paired {PersonTime.Date(row.Pairing.Created.ToLocalTime())}";

    private readonly AppAuthority _authority;
    private readonly Action<Action> _post;
}
