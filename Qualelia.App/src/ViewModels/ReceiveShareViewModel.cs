/*
 * Carries one shared secret from its address to a kept vault item. The constructor either waits
 * for a pasted link or reads the address it was given. A press of Open, or StartAsync, first
 * peeks: it asks the opener what the link holds and sets IsReady, NeedsPassphrase or a failure. A
 * later press opens the link once, and Show fills the rows and the places to save into. AddToVault
 * and AddToItem write through the chosen place's session and report through the done callback with
 * an undo, while closing goes through AskBeforeLeaving, which pauses a close that would lose a
 * one-time view. Every await is followed by a check of _disposed, so a reception let go
 * mid-request changes nothing afterwards.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.Terms;
using Qualelia.Core;
using Qualelia.Core.Account;
using Qualelia.Core.Sharing;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One reception of the receive window: ask the server what an address holds, ask for a passphrase or a sign-in when the
/// link wants one, open it, and then either let the user keep the item in one of the vaults they have open or let go of what
/// was read. The address is either arrived with, or a link pasted into the window. Everything it shows is set as text.
/// </summary>
internal sealed partial class ReceiveShareViewModel : ObservableObject, IDisposable
{
    /// <summary>Set when this reception stops: from then on nothing it does writes anywhere or touches the window it was built with.</summary>
    private bool _disposed;

    /// <summary>Set once the user chose to let go of what was read, so closing asks no more.</summary>
    private bool _letGo;

    /// <summary>The address opened from, held so a peek or an opening can be asked again.</summary>
    private ShareAddress? _address;
    private readonly ShareOpener _opener;
    private readonly ClipboardCountdown _clipboard;
    /// <summary>
    /// Called only once, in Show, so the choices are the places open at the moment the item was
    /// read.
    /// </summary>
    private readonly Func<IReadOnlyList<SaveInChoice>> _places;
    /// <summary>
    /// Receives the sentence to show and a toast action that undoes the write.
    /// </summary>
    private readonly Action<string, ToastAction> _done;
    private readonly Action _close;
    /// <summary>
    /// Turns the expiry the peek reports into a remaining duration, and is handed on to any sign-in
    /// made here.
    /// </summary>
    private readonly TimeProvider _clock;
    /// <summary>
    /// Optional: without it, an expired sign-in cannot be resumed in this window, and the reception
    /// stops at the error.
    /// </summary>
    private readonly AccountSignIn? _account;
    private readonly TermsGate? _terms;

    /// <summary>What was read, kept until the reception is disposed.</summary>
    private SharePayload? _payload;

    /// <summary>Who sent it, as the server said: never proof of the sender, and only ever set as text.</summary>
    private string? _sharedBy;
    /// <summary>
    /// Names of the read fields already written into a vault. LosesOnClose, IsHolding and AddToItem
    /// compare rows against it by ordinal name, so two rows with the same name count as kept
    /// together.
    /// </summary>
    private readonly HashSet<string> _kept = new(StringComparer.Ordinal);

    /// <summary>The account the link opens under, as the peek said. Never shown: the account prose is the <see cref="AccountSignInViewModel"/>'s.</summary>
    private SignedInAccount? _opensAs;

    /// <summary>The close the window paused while it asks whether to let go of what was read.</summary>
    private Action? _afterLeave;

    /// <summary>The peek or opening a pasted link started.</summary>
    internal Task Peeking { get; private set; } = Task.CompletedTask;
    /// <summary>
    /// True only when built without an address, and cleared once a pasted link reads as one. While
    /// true, the Open button needs non-blank link text.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand))]
    internal partial bool AsksLink { get; private set; }
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand))]
    internal partial string LinkText { get; set; } = string.Empty;
    [ObservableProperty] internal partial string Host { get; private set; } = string.Empty;
    /// <summary>
    /// Taken from the address's IsElsewhere. While it is set, StartAsync does nothing and the Open
    /// button stays enabled, so pressing it is what lets the peek go ahead.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand))] internal partial bool AsksHost { get; private set; }
    /// <summary>
    /// Set only by a peek that answered Opened or NeedsPassphrase. Fail, Show and AskToSignInAgain
    /// clear it. With it set, a press of Open opens instead of peeking again.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand))] internal partial bool IsReady { get; private set; }
    [ObservableProperty] internal partial string OpensWarning { get; private set; } = string.Empty;
    [ObservableProperty] internal partial string ExpiresText { get; private set; } = string.Empty;
    [ObservableProperty] internal partial string SenderText { get; private set; } = string.Empty;
    [ObservableProperty] internal partial string PrivacyText { get; private set; } = string.Empty;

    /// <summary>Whether the link waits for a sign-in before it opens.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ConfirmCommand))]
    internal partial bool NeedsSignIn { get; private set; }

    /// <summary>
    /// Made at most once per reception, by AskToSignInAgain, and disposed with the reception.
    /// </summary>
    [ObservableProperty] internal partial AccountSignInViewModel? SignIn { get; private set; }

    /// <summary>The peek run again after a sign-in.</summary>
    internal Task SigningIn { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// While set, the Open button also waits for the passphrase box to hold a value.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand))] internal partial bool NeedsPassphrase { get; private set; }
    /// <summary>The passphrase box the window binds.</summary>
    internal SecretField Passphrase { get; }
    /// <summary>
    /// Covers both peeking and opening, and it disables the Open button so a second press cannot
    /// start a request alongside the first.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand))] internal partial bool IsBusy { get; private set; }
    /// <summary>Set while opening, the one time the payload crosses the wire; closing waits for it.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(CloseCommand))] internal partial bool IsOpening { get; private set; }
    /// <summary>
    /// Set only at the end of Show, and nothing here clears it, so a reception shows at most one
    /// item.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowsStatus)), NotifyPropertyChangedFor(nameof(ShowsOpenedActions)), NotifyCanExecuteChangedFor(nameof(AddToVaultCommand)), NotifyCanExecuteChangedFor(nameof(BeginAddToItemCommand))] internal partial bool IsOpened { get; private set; }
    /// <summary>
    /// Hidden while the leave question is up, so the question replaces the save actions rather than
    /// sitting beside them.
    /// </summary>
    internal bool ShowsOpenedActions => IsOpened && !IsAskingToLeave;
    internal bool ShowsStatus => !IsOpened;
    [ObservableProperty] internal partial string Status { get; private set; } = string.Empty;
    [ObservableProperty] internal partial bool IsError { get; private set; }

    /// <summary>Whether the one button under the link asks again after an answer that may change.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenCommand)), NotifyPropertyChangedFor(nameof(OpenLabel))]
    internal partial bool CanRetry { get; private set; }

    /// <summary>Whether opening is offered at all: not once an answer says asking again will not help.</summary>
    [ObservableProperty] internal partial bool OffersOpen { get; private set; } = true;
    /// <summary>
    /// Reads as a retry only while CanRetry holds, which only Fail sets.
    /// </summary>
    internal string OpenLabel => CanRetry ? Strings.TryAgain : Strings.Open;
    /// <summary>The item's name as the link has it, sanitized and set as text.</summary>
    [ObservableProperty] internal partial string SharedTitle { get; private set; } = string.Empty;
    [ObservableProperty] internal partial string ViewsLeftText { get; private set; } = string.Empty;
    /// <summary>
    /// Null when the server gave no count. LosesOnClose treats null and 0 alike as a last view: a
    /// count of 2 never asks before closing, while null or 0 does.
    /// </summary>
    internal int? ViewsLeft { get; private set; }
    /// <summary>The fields read, one row each.</summary>
    [ObservableProperty] internal partial IReadOnlyList<ReceivedFieldRow> Fields { get; private set; } = Array.Empty<ReceivedFieldRow>();

    /// <summary>Whether closing now would give this away: an item that has been read and been neither saved nor set aside, for a view that runs out.</summary>
    internal bool LosesOnClose => IsOpened && !_disposed && !_letGo && ViewsLeft is not > 0 && Fields.Any(row => !_kept.Contains(row.Name));
    /// <summary>Whether the window holds anything worth asking about: the item is being read, or has been read here and not all of it has been kept.</summary>
    internal bool IsHolding => IsOpening || (IsOpened && Fields.Any(row => !_kept.Contains(row.Name)));

    /// <summary>The leave the window asked about before going, while the question is open.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsAskingToLeave)), NotifyPropertyChangedFor(nameof(LeaveQuestion)), NotifyPropertyChangedFor(nameof(LeaveLabel)), NotifyPropertyChangedFor(nameof(ConfirmCommand)), NotifyPropertyChangedFor(nameof(CancelKeyCommand)), NotifyPropertyChangedFor(nameof(ShowsOpenedActions))]
    internal partial ShareLeave? Leaving { get; private set; }

    /// <summary>Whether the leave question is up.</summary>
    internal bool IsAskingToLeave => Leaving is not null;

    /// <summary>
    /// A null Leaving falls to the close wording, the same as ShareLeave.Close.
    /// </summary>
    internal string LeaveQuestion => Leaving switch
    {
        ShareLeave.Lock => Strings.ThisLinkWontOpenAgainLockAnyway,
        ShareLeave.Quit => Strings.ThisLinkWontOpenAgainQuitAnyway,
        _ => Strings.ThisLinkWontOpenAgainCloseAnyway,
    };

    internal string LeaveLabel => Leaving switch
    {
        ShareLeave.Lock => Strings.LockLabel,
        ShareLeave.Quit => Strings.Quit,
        _ => Strings.Close,
    };

    /// <summary>The title the item is saved under, made free in the chosen vault whenever the place changes.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddToVaultCommand))] internal partial string Title { get; set; } = string.Empty;
    /// <summary>
    /// Filled once, in Show, from the places callback.
    /// </summary>
    [ObservableProperty] internal partial IReadOnlyList<SaveInChoice> Places { get; private set; } = Array.Empty<SaveInChoice>();
    /// <summary>
    /// Computed from Places, so Show raises its change notification by hand.
    /// </summary>
    internal bool ChoosesPlace => Places.Count > 1;
    /// <summary>The place the item is saved in.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddToVaultCommand)), NotifyCanExecuteChangedFor(nameof(BeginAddToItemCommand))] internal partial SaveInChoice? SaveIn { get; set; }
    /// <summary>Set when the user chose to add a field to an existing item instead of saving a new one.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddToItemCommand))] internal partial bool IsAddingToItem { get; private set; }
    /// <summary>The items to add to, read when that choice is made and again when the place changes.</summary>
    [ObservableProperty] internal partial IReadOnlyList<string> Items { get; private set; } = Array.Empty<string>();
    /// <summary>
    /// An item path in the chosen vault's listing. OnSaveInChanged resets it to null, because a
    /// path chosen in one vault says nothing about another.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddToItemCommand)), NotifyPropertyChangedFor(nameof(ReplaceNote))]
    internal partial string? TargetItem { get; set; }
    /// <summary>The field to add to the chosen item.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AddToItemCommand)), NotifyPropertyChangedFor(nameof(ReplaceNote))] internal partial ReceivedFieldRow? TargetField { get; set; }

    /// <summary>Set, as text, when the chosen item already has a field by the chosen field's name: adding would overwrite it, which is never done silently.</summary>
    internal string ReplaceNote => TargetField?.Field is { } @field && Target() is { } name && SaveIn?.Session.Unlocked is { } vault && ShareReceipt.Replaces(vault, name, @field)
        ? UseText.ShareReplaces(TargetField.Spoken)
        : string.Empty;
    /// <summary>
    /// Separate from Status: it carries save problems and the note that another link is already
    /// being received, and it is cleared after a successful field add.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))] internal partial string? Error { get; private set; }
    internal bool HasError => Error is not null;

    /// <summary>The command the window's key bindings and confirm button both run, refused while one is running.</summary>
    internal AsyncRelayCommand OpenCommand { get; }
    /// <summary>Refused while an opening is running.</summary>
    internal RelayCommand CloseCommand { get; }
    /// <summary>Let go of what was read and finish the close the window paused.</summary>
    internal RelayCommand ConfirmLeaveCommand { get; }
    /// <summary>Put the question away and carry on exactly where the window was.</summary>
    internal RelayCommand CancelLeaveCommand { get; }
    /// <summary>
    /// Each save command's enabled state is refreshed by the NotifyCanExecuteChangedFor attributes
    /// on the properties it reads, not by polling.
    /// </summary>
    internal RelayCommand AddToVaultCommand { get; }
    internal RelayCommand BeginAddToItemCommand { get; }
    internal RelayCommand AddToItemCommand { get; }
    internal RelayCommand CancelAddToItemCommand { get; }

    /// <summary>
    /// The forward button: nothing while a question is asked; before opening, sending the sign-in email while one is waited for
    /// and opening otherwise; after opening, adding to an item or saving a new one.
    /// </summary>
    internal ICommand? ConfirmCommand => IsAskingToLeave ? null
        : !IsOpened ? NeedsSignIn ? SignIn is { IsWaiting: false } sign ? sign.SendCommand : null : OpenCommand
        : IsAddingToItem ? AddToItemCommand
        : AddToVaultCommand;

    /// <summary>What the cancel key runs: putting the question away while one is asked, closing otherwise.</summary>
    internal ICommand? CancelKeyCommand => IsAskingToLeave ? CancelLeaveCommand : CloseCommand;

    /// <summary>
    /// Ask before closing would give away what was read. <paramref name="then"/> is the close the window has paused, run once
    /// the question is answered yes.
    /// </summary>
    internal bool AskBeforeLeaving(ShareLeave leave, Action then)
    {
        // The action is stored and run later, so it must be present now.
        ArgumentNullException.ThrowIfNull(then);
        // Nothing would be lost, for example a link with 3 views left or every field already kept,
        // so the caller is told to close on its own.
        if (!LosesOnClose)
        {
            return false;
        }
        // Held until ConfirmLeaveCommand runs it or CancelLeave drops it.
        _afterLeave = then;
        // Leaves the add-to-item page, so the question shows over the opened item rather than over
        // that page.
        IsAddingToItem = false;
        Leaving = leave;
        return true;
    }

    /// <summary>Say, where opening is asked for, that another link already has a reception running, so nothing was set aside for this one.</summary>
    internal void SayAnotherLinkWaits() => Error = Strings.CloseTheOpenShareFirst;

    /// <param name="opener">Asks the server what a link holds and opens it.</param>
    /// <param name="clipboard">The clipboard the app's other surfaces use, so copying here clears exactly as theirs do.</param>
    /// <param name="places">The places to save into, read once the item has been read.</param>
    /// <param name="done">Said once a vault is added to or an item is edited, with one way back.</param>
    /// <param name="close">The window's own way to close, paused with <see cref="Leaving"/> when there is something to give away.</param>
    /// <param name="address">The link the address arrived with, absent when the link is pasted into the window instead.</param>
    internal ReceiveShareViewModel(ShareAddress? address, ShareOpener opener, ClipboardCountdown clipboard, Func<IReadOnlyList<SaveInChoice>> places, Action<string, ToastAction> done, Action close, TimeProvider? clock = null, AccountSignIn? account = null, TermsGate? terms = null)
    {
        // Only the address and the three trailing arguments may be null.
        ArgumentNullException.ThrowIfNull(opener);
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(places);
        ArgumentNullException.ThrowIfNull(done);
        ArgumentNullException.ThrowIfNull(close);
        _address = address;
        _opener = opener;
        _clipboard = clipboard;
        _places = places;
        _done = done;
        _close = close;
        _clock = clock ?? TimeProvider.System;
        _account = account;
        _terms = terms;
        // The passphrase box is given the same clipboard countdown as the rest of the window.
        Passphrase = new SecretField(clipboard);
        // The rule: never while busy; while a link is awaited, any non-blank text; otherwise a
        // host question, a retry, or a ready answer whose passphrase, if one is needed, has been
        // typed. For example, ready, needing a passphrase and with an empty box, the button is
        // disabled.
        OpenCommand = new AsyncRelayCommand(OpenPressedAsync, () => IsBusy ? false : AsksLink ? LinkText.Trim().Length > 0 : AsksHost || CanRetry || (IsReady && (!NeedsPassphrase || Passphrase.HasValue)));
        // HasValue feeds the rule above, so any change in the box re-evaluates the button.
        Passphrase.PropertyChanged += (_, _) => OpenCommand.NotifyCanExecuteChanged();
        // Asks first and closes at once only when no question is needed. The command is disabled
        // while the payload is in flight, so the window cannot close in the middle of the one
        // opening.
        CloseCommand = new RelayCommand(() => { if (!AskBeforeLeaving(ShareLeave.Close, _close)) { _close(); } }, () => !IsOpening);
        ConfirmLeaveCommand = new RelayCommand(() =>
        {
            // Read before CancelLeave clears the field.
            var then = _afterLeave;
            // Set before the paused close runs again, so LosesOnClose is false on that second pass
            // and the question is not asked twice.
            _letGo = true;
            CancelLeave();
            then?.Invoke();
        });
        CancelLeaveCommand = new RelayCommand(CancelLeave);
        // The title must be non-blank once trimmed; OnSaveInChanged proposes it when a place is
        // chosen.
        AddToVaultCommand = new RelayCommand(AddToVault, () => IsOpened && SaveIn is not null && Title.Trim().Length > 0);
        BeginAddToItemCommand = new RelayCommand(BeginAddToItem, () => IsOpened && SaveIn is not null);
        AddToItemCommand = new RelayCommand(AddToItem, () => IsAddingToItem && TargetItem is not null && TargetField is not null);
        CancelAddToItemCommand = new RelayCommand(() => IsAddingToItem = false);
        AsksLink = address is null;
        Status = AsksLink ? Strings.ShareLinkPasteHint : Strings.CheckingTheLink;
        if (address is not null)
        {
            // Sets up the host and the host question before the window ever calls StartAsync.
            Address(address);
        }
    }

    /// <summary>Peek at the address, unless the window first waits for a link to be pasted or for its host to be trusted.</summary>
    internal Task StartAsync() => AsksHost || AsksLink ? Task.CompletedTask : PeekAsync();

    /// <summary>Put the question away without leaving.</summary>
    private void CancelLeave()
    {
        // Clearing Leaving raises IsAskingToLeave and the command switches, so both keys return to
        // their normal actions.
        _afterLeave = null;
        Leaving = null;
    }

    /// <summary>Let go of everything read: the fields, the payload, the account, the passphrase and the sign-in.</summary>
    public void Dispose()
    {
        // Set first, so a peek or an opening still awaiting its answer returns without touching
        // the window once that answer arrives.
        _disposed = true;
        foreach (var row in Fields)
        {
            // Each row is told to forget its value before the list is dropped.
            row.Forget();
        }
        Fields = Array.Empty<ReceivedFieldRow>();
        _payload = null;
        _opensAs = null;
        _afterLeave = null;
        TargetField = null;
        // Disposes the passphrase box, and the sign-in view model if one was made.
        Passphrase.Dispose();
        SignIn?.Dispose();
    }

    /// <summary>Tell the window what the address says it is, its host always spoken and the question of trusting it asked where it applies.</summary>
    private void Address(ShareAddress address)
    {
        _address = address;
        Host = address.Endpoint.Authority;
        // When the address points elsewhere, the status names the host and nothing is asked of the
        // server until the user presses Open.
        AsksHost = address.IsElsewhere;
        if (AsksHost)
        {
            Status = UseText.ShareFromHost(Host);
        }
    }

    private Task OpenPressedAsync()
    {
        if (AsksLink)
        {
            // A paste that does not read as a share link keeps its text in the box and shows an
            // error.
            if (!ShareAddress.TryRead(LinkText, out var typed))
            {
                IsError = true;
                Status = Strings.ThatIsNotAShareLink;
                return Task.CompletedTask;
            }
            LinkText = string.Empty;
            AsksLink = false;
            IsError = false;
            Status = Strings.CheckingTheLink;
            Address(typed);
            // Goes through StartAsync, so a pasted link whose host is elsewhere stops at the host
            // question instead of peeking at once.
            return StartAsync();
        }
        // An answer already in hand opens; everything else asks again.
        return AsksHost || CanRetry || !IsReady ? PeekAsync() : OpenAsync();
    }

    /// <summary>Ask the server what the link holds without opening it: offered as it is, or waiting for a passphrase.</summary>
    private async Task PeekAsync()
    {
        if (_address is not { } address)
        {
            return;
        }
        // Peeking clears the host question: pressing Open while it was shown is the user's answer.
        AsksHost = false;
        CanRetry = false;
        IsBusy = true;
        IsError = false;
        Status = Strings.CheckingTheLink;
        ShareOpened opened;
        try
        {
            opened = await _opener.PeekAsync(address).ConfigureAwait(true);
        }
        finally
        {
            // Reset in finally, so the button comes back even when the peek throws; the exception
            // still reaches the command.
            IsBusy = false;
        }
        // The reception was let go during the peek: nothing read is applied.
        if (_disposed)
        {
            return;
        }
        switch (opened.End)
        {
            case ShareOpenEnd.Opened:
            case ShareOpenEnd.NeedsPassphrase:
                NeedsPassphrase = opened.End == ShareOpenEnd.NeedsPassphrase;
                // A peek without a count is warned about as a single view.
                OpensWarning = UseText.ShareOpensWarning(opened.ViewsLeft ?? 1);
                // The remaining time is the expiry minus the clock's current time: an expiry 30
                // minutes ahead is shown as 30 minutes left.
                ExpiresText = opened.ExpiresAt is { } expires ? UseText.ShareExpiresIn(expires - _clock.GetUtcNow()) : string.Empty;
                Sender(opened.SharedBy);
                // Kept so OpenAsync opens under the same account and a later sign-in can be
                // prefilled with its email.
                _opensAs = opened.OpensAs;
                // The account email is sanitized as prose and capped at 128 before it reaches the
                // privacy text; it is null when the link opens under no account.
                PrivacyText = UseText.ShareOpeningTells(opened.OpensAs is { } opensAs ? EntryNameSanitizer.SanitizeProse(opensAs.Email, EntryNameSanitizer.MaximumLength).Text : null);
                Status = NeedsPassphrase ? Strings.ThisLinkNeedsItsPassphrase : string.Empty;
                OffersOpen = true;
                IsReady = true;
                return;
            case ShareOpenEnd.Failed:
                // A refusal may change, so asking again stays offered.
                Fail(opened.Message, retry: true);
                return;
            case ShareOpenEnd.Gone:
                // An unreachable link is final, and the message also tells the user to ask the
                // sender for a new one.
                Fail(opened.Message, retry: false);
                return;
        }

        // Any other end, such as a sign-in requirement reported by the peek itself, is shown as a
        // failure that may be retried.
        Fail(opened.Message, retry: true);
    }

    /// <summary>Open the link with the passphrase typed, if it needs one.</summary>
    private async Task OpenAsync()
    {
        if (_address is not { } address)
        {
            return;
        }
        IsBusy = true;
        // Disables CloseCommand until the server has answered.
        IsOpening = true;
        IsError = false;
        Status = Strings.OpeningTheLink;
        // The passphrase leaves its box only as a copy that is cleared once the server has answered.
        var typed = NeedsPassphrase ? Passphrase.Compose().ToCharArray() : Array.Empty<char>();
        ShareOpened opened;
        try
        {
            // Opened under the account the peek named, if any.
            opened = await _opener.OpenAsync(address, typed, _opensAs).ConfigureAwait(true);
        }
        finally
        {
            // The copied characters are wiped whatever the outcome, including a throw.
            Array.Clear(typed);
            IsBusy = false;
            IsOpening = false;
        }
        if (_disposed)
        {
            // Let go while the view was still in flight: everything here is thrown away, whatever it was.
            return;
        }
        switch (opened.End)
        {
            case ShareOpenEnd.Opened:
                Show(opened);
                return;
            case ShareOpenEnd.NeedsPassphrase:
                // The server wants a passphrase the peek did not ask for. IsReady is still set, so
                // the next press, once the box is filled, opens rather than peeking.
                NeedsPassphrase = true;
                Status = Strings.ThisLinkNeedsItsPassphrase;
                return;
            case ShareOpenEnd.WrongPassphrase:
                // Likely a wrong passphrase: the box is emptied, but IsReady stays set so typing
                // it again and pressing Open retries the opening directly, without the retry
                // label.
                Passphrase.Clear();
                IsError = true;
                Status = SharingViewModel.Sentence(opened.Message);
                return;
            case ShareOpenEnd.Gone:
                Fail(opened.Message, retry: false);
                return;
            case ShareOpenEnd.SignInExpired:
                AskToSignInAgain();
                return;
        }

        // Retry is withheld only when the view was deleted just now and no views are left. Spent
        // DeletedNow with ViewsLeft null or 0 is final, while DeletedNow with ViewsLeft 2 is
        // retryable, since a null count is not greater than 0.
        Fail(opened.Message, retry: opened.Spent is not ShareViewSpent.Yes || opened.ViewsLeft > 0);
    }

    /// <summary>Stop at an answer that did not open: said as an error, with asking again offered only where it may help.</summary>
    private void Fail(string message, bool retry)
    {
        IsReady = false;
        // The passphrase question and the box are dropped, so a retry starts again from a fresh
        // peek.
        NeedsPassphrase = false;
        Passphrase.Clear();
        IsError = true;
        CanRetry = retry;
        OffersOpen = retry;
        // A final failure appends the sentence asking the sender for a new link.
        Status = SharingViewModel.Sentence(message) + (retry ? string.Empty : " " + Strings.AskWhoeverSentItForANewLink);
    }

    /// <summary>Offer the email to send the <c>AccountSignIn</c> to, carrying over the account already shown, so retrying does not mean typing the address again.</summary>
    private void AskToSignInAgain()
    {
        // Captured before being cleared, so the new sign-in form starts with that email.
        var resume = _opensAs;
        _opensAs = null;
        IsReady = false;
        NeedsPassphrase = false;
        Passphrase.Clear();
        IsError = true;
        CanRetry = false;
        OffersOpen = false;
        Status = Strings.ShareSignInExpired;
        // With no account service, the reception stops at the error. With a sign-in already made,
        // that same one is shown again instead of building another.
        if (_account is null || SignIn is not null)
        {
            NeedsSignIn = SignIn is not null;
            return;
        }

        var sign = new AccountSignInViewModel(_account, _clock, _terms) { Email = resume?.Email ?? string.Empty };
        // After signing in, the link is peeked again, and SigningIn holds that task.
        sign.SignedIn += (_, _) =>
        {
            NeedsSignIn = false;
            SigningIn = PeekAsync();
        };
        // ConfirmCommand turns on IsWaiting, so its change is re-raised whenever that property
        // changes.
        sign.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(AccountSignInViewModel.IsWaiting)) { OnPropertyChanged(nameof(ConfirmCommand)); } };
        SignIn = sign;
        NeedsSignIn = true;
    }

    private void Sender(string? sharedBy)
    {
        _sharedBy = sharedBy;
        // The sender is sanitized as prose and capped at 128 before it becomes text, and is empty
        // when none was given.
        SenderText = sharedBy is null ? string.Empty : UseText.ShareFrom(EntryNameSanitizer.SanitizeProse(sharedBy, EntryNameSanitizer.MaximumLength).Text);
    }

    private void Show(ShareOpened opened)
    {
        _payload = opened.Payload;
        // The opening's sender wins; otherwise the one from the peek is kept.
        Sender(opened.SharedBy ?? _sharedBy);
        Passphrase.Clear();
        NeedsPassphrase = false;
        IsReady = false;
        // The title is sanitized as a name and capped at 128, unlike the prose fields.
        SharedTitle = EntryNameSanitizer.Sanitize(_payload.Title, EntryNameSanitizer.MaximumLength).Text;
        ViewsLeft = opened.ViewsLeft;
        // A missing count is passed on as 0.
        ViewsLeftText = UseText.ShareOpenedNote(opened.ViewsLeft ?? 0);
        var rows = new List<ReceivedFieldRow>();
        // Each row is given the shared clipboard countdown, so copying a field clears as copies
        // elsewhere do.
        rows.AddRange(_payload.Fields.Select(@field => new ReceivedFieldRow(@field, _clipboard)));
        Fields = rows.AsReadOnly();
        Places = _places();
        OnPropertyChanged(nameof(ChoosesPlace));
        // Picks the first place. Setting it runs OnSaveInChanged, which needs _payload already set
        // to propose a free title and to list items.
        SaveIn = Places.Count > 0 ? Places[0] : null;
        // Highlights the first field for the add-to-item page.
        TargetField = Fields.Count > 0 ? Fields[0] : null;
        // Set last, so the save commands re-evaluate with the place and title already in place.
        IsOpened = true;
    }

    private void AddToVault()
    {
        if (_payload is not { } payload || SaveIn is not { } place)
        {
            return;
        }
        var title = Title.Trim();
        var sharedBy = _sharedBy;
        // The second delegate is handed the add's result; here it accepts any result.
        var write = place.Session.Write(
            vault => ShareReceipt.AddItem(vault, payload, title, sharedBy),
            _ => true);
        // A problem is shown in place and the window stays open with everything still held.
        if (write.Problem("add it again") is { } problem)
        {
            Error = problem;
            return;
        }
        var made = write.Value.Name;
        var skipped = write.Value.Skipped;
        // Every row now counts as kept, so closing asks nothing.
        _kept.UnionWith(Fields.Select(field => field.Name));
        // The toast names the new item's sanitized title, the vault, and how many fields were
        // skipped.
        _done(UseText.ShareAddedItem(EntryNameSanitizer.Sanitize(made.Title, EntryNameSanitizer.MaximumLength).Text, place.Vault, skipped.Count),
            new ToastAction(Strings.Undo, () =>
            {
                // Undo removes the item that was made, by the name the write returned.
                place.Session.Write(vault => vault.RemoveEntry(made) != default, removed => removed);
            }));
        _close();
    }

    /// <summary>Show the page that chooses the item the fields go into.</summary>
    private void BeginAddToItem()
    {
        // Lists the items of the place chosen at this moment; OnSaveInChanged refreshes the list
        // if the place changes.
        Items = ListItems(SaveIn);
        IsAddingToItem = true;
    }

    /// <summary>Add the highlighted field to the chosen item, undoable, and close once every field has been kept.</summary>
    private void AddToItem()
    {
        if (TargetField?.Field is not { } field || Target() is not { } target || SaveIn is not { } place)
        {
            return;
        }
        // Taken before the write, for the toast text.
        var spoken = TargetField.Spoken;
        // The second delegate passes the add's own result through, which decides the outcome
        // checked below.
        var write = place.Session.Write(vault => ShareReceipt.AddToField(vault, target, field), written => written);
        if (write.Problem("add it again") is { } problem)
        {
            Error = problem;
            return;
        }
        if (write.Outcome is WriteOutcome.NothingToSave)
        {
            // The chosen path no longer resolves to an item in this vault, so nothing was written.
            Error = Strings.ThatItemIsNotInThisVaultAnyMore;
            return;
        }
        // Only this field is marked kept; the others still count toward LosesOnClose.
        _kept.Add(field.Name);
        Error = null;
        _done(UseText.ShareAddedField(spoken, EntryNameSanitizer.Sanitize(target.Title, EntryNameSanitizer.MaximumLength).Text),
            new ToastAction(Strings.Undo, () =>
            {
                // Undo writes the item back through RestoreRevision.
                place.Session.Write(vault => vault.RestoreRevision(target, 0), restored => restored);
            }));
        // With 3 rows, the third successful add closes the window; the first two return to the
        // opened page.
        if (Fields.All(shown => _kept.Contains(shown.Name)))
        {
            _close();
            return;
        }
        IsAddingToItem = false;
        // Moves the highlight to the first field not yet kept.
        TargetField = Fields.FirstOrDefault(shown => !_kept.Contains(shown.Name));
    }

    /// <summary>The item the chosen path names in the chosen vault, if there is one.</summary>
    private EntryName? Target()
    {
        if (TargetItem is not { } path || SaveIn?.Session.Unlocked is not { } vault)
        {
            return null;
        }
        try
        {
            // A lookup that throws VaultException counts as no item, so ReplaceNote stays empty
            // and AddToItem does nothing.
            return vault.Find(path) is { } entry ? EntryName.Of(entry) : null;
        }
        catch (VaultException)
        {
            return null;
        }
    }

    /// <summary>The item paths of the place's vault, each once and in order; none when it is locked.</summary>
    private static List<string> ListItems(SaveInChoice? place) => place?.Session.Unlocked is not { } vault
        ? new List<string>()
        : vault.ReadEntries().Select(entry => entry.Path).Distinct(StringComparer.Ordinal)
            .OrderBy(path => path, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>A pasted link that reads as one is opened at once.</summary>
    partial void OnLinkTextChanged(string value)
    {
        // Runs on every text change; only a paste that reads as a link, while a link is still
        // awaited, starts anything.
        if (AsksLink && ShareAddress.TryRead(value, out _))
        {
            // Held in Peeking so the started work can be awaited.
            Peeking = OpenPressedAsync();
        }
    }

    /// <summary>
    /// ConfirmCommand is computed, so its change is raised by hand.
    /// </summary>
    partial void OnIsOpenedChanged(bool value) => OnPropertyChanged(nameof(ConfirmCommand));

    /// <summary>A new place gets a title free in its vault and its own items to choose from.</summary>
    partial void OnSaveInChanged(SaveInChoice? value)
    {
        // Proposes a title free in the new vault. With no unlocked vault, or nothing read yet, the
        // current title stays.
        Title = value?.Session.Unlocked is { } vault && _payload is { } payload ? ShareReceipt.FreeTitle(vault, payload.Title) : Title;
        Items = ListItems(value);
        // The chosen path belonged to the previous vault's listing.
        TargetItem = null;
    }

    /// <summary>
    /// Moving to or from the add-to-item page switches what ConfirmCommand runs.
    /// </summary>
    partial void OnIsAddingToItemChanged(bool value) => OnPropertyChanged(nameof(ConfirmCommand));
}
