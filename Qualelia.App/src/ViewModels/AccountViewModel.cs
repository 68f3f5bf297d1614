/*
 * Shows this computer's account session from AccountSignIn, with every state change passing
 * through Show, which turns the current SignedInAccount (or null) into flags and texts.
 * Construction, Refresh, a sign-in in the embedded panel and each finished exit all call it.
 * Signing out everywhere and deleting take two steps: an ask command sets one confirming flag, and
 * only that flag enables the matching confirm command. IsBusy is set around each awaited call and
 * disables every exit command until it returns.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.Terms;
using Qualelia.Core;
using Qualelia.Core.Account;

namespace Qualelia.App.ViewModels;

/// <summary>What an already signed-in Premium user sees under Account: which account
/// this computer is signed in to, sign out, sign out everywhere, and delete the account - a screen
/// over <see cref="AccountSignIn"/>, which owns the local session and the three exits. While signed
/// out it shows the very panel Premium's sign-in panel uses (<see cref="SignIn"/>), so "Manage your
/// account" works for someone who lost the sign-in password and mailed a reset token back. The
/// questions are asked first, with their consequences spoken: the account the exits end is this
/// computer's sign-in, not the exercise client ID or Premium unlock on it.</summary>
internal sealed partial class AccountViewModel : ObservableObject, IDisposable
{
    private readonly AccountSignIn _signIn;
    private readonly TimeProvider _clock;

    /// <param name="terms">Lets the sign-in panel's own "accepting" link open Terms and conditions
    /// - <c>null</c> (ordinary uses) leaves those words plain.</param>
    internal AccountViewModel(AccountSignIn signIn, TimeProvider clock, TermsGate? terms = null)
    {
        ArgumentNullException.ThrowIfNull(signIn);
        ArgumentNullException.ThrowIfNull(clock);
        _signIn = signIn;
        _clock = clock;
        SignIn = new AccountSignInViewModel(signIn, clock, terms);
        // After the embedded panel signs in, Show switches to the account view and the greeting is
        // set afterwards, since Show leaves Message as it was.
        SignIn.SignedIn += (_, account) =>
        {
            Show(account);
            Message = UseText.SignedInAs(Shown(account.Email));
        };

        // Each CanExecute reads properties whose NotifyCanExecuteChangedFor lists name this
        // command, so a condition that reads a new property needs that property's attribute
        // extended too, or the button will not refresh.
        SignOutCommand = new AsyncRelayCommand(() => SignOutAsync(false), () => IsSignedIn && !IsBusy);
        AskSignOutEverywhereCommand = new RelayCommand(() => Ask(true), () => IsSignedIn && !IsBusy);
        // The confirm commands need their confirming flag, so they cannot run without the ask
        // step: AskDeleteCommand calls Ask(false), IsConfirmingDelete becomes true, and
        // DeleteCommand enables unless busy.
        SignOutEverywhereCommand = new AsyncRelayCommand(() => SignOutAsync(true), () => IsConfirmingSignOutEverywhere && !IsBusy);
        AskDeleteCommand = new RelayCommand(() => Ask(false), () => IsSignedIn && !IsBusy);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => IsConfirmingDelete && !IsBusy);
        // Cancel has no condition and clears both questions through Ask(null).
        CancelCommand = new RelayCommand(() => Ask(null));
        // The starting state comes from whatever session AccountSignIn already holds, possibly
        // none.
        Show(signIn.Current);
    }

    /// <summary>The sign-in panel shown while signed out, over the very same sign-in
    /// operations Premium's sign-in panel uses.</summary>
    internal AccountSignInViewModel SignIn { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsSignedOut)),
     NotifyCanExecuteChangedFor(nameof(SignOutCommand), nameof(AskSignOutEverywhereCommand), nameof(AskDeleteCommand))]
    internal partial bool IsSignedIn { get; private set; }

    /// <summary>
    /// IsSignedIn's NotifyPropertyChangedFor raises the change for this derived value.
    /// </summary>
    internal bool IsSignedOut => !IsSignedIn;

    [ObservableProperty] internal partial string SignedInText { get; private set; } = string.Empty;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SignOutEverywhereCommand))]
    internal partial bool IsConfirmingSignOutEverywhere { get; private set; }

    [ObservableProperty] internal partial string SignOutEverywhereQuestion { get; private set; } = string.Empty;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    internal partial bool IsConfirmingDelete { get; private set; }

    [ObservableProperty,
     NotifyCanExecuteChangedFor(nameof(SignOutCommand), nameof(AskSignOutEverywhereCommand), nameof(SignOutEverywhereCommand),
         nameof(AskDeleteCommand), nameof(DeleteCommand))]
    internal partial bool IsBusy { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMessage))]
    internal partial string? Message { get; private set; }

    internal bool HasMessage => Message is not null;

    internal AsyncRelayCommand SignOutCommand { get; }
    internal RelayCommand AskSignOutEverywhereCommand { get; }
    internal AsyncRelayCommand SignOutEverywhereCommand { get; }
    internal RelayCommand AskDeleteCommand { get; }
    internal AsyncRelayCommand DeleteCommand { get; }
    internal RelayCommand CancelCommand { get; }

    /// <summary>
    /// Re-reads the session and, through Show, also drops any open question.
    /// </summary>
    internal void Refresh() => Show(_signIn.Current);

    /// <summary>
    /// Only the embedded panel is disposed, since it is the only disposable this class creates.
    /// </summary>
    public void Dispose() => SignIn.Dispose();

    private void Show(SignedInAccount? account)
    {
        IsSignedIn = account is not null;
        // IssuedAt is converted into the TimeProvider's local zone, so the shown time follows the
        // injected clock rather than the machine's zone directly.
        SignedInText = account is null
            ? string.Empty
            : UseText.SignedInSince(Shown(account.Email), TimeZoneInfo.ConvertTime(account.IssuedAt, _clock.LocalTimeZone));
        SignOutEverywhereQuestion = account is null ? string.Empty : UseText.SignOutEveryComputer(Shown(account.Email));
        // Show always ends by clearing both questions, so any session change closes an open
        // confirmation.
        Ask(null);
    }

    /// <summary>
    /// A null means no question, true means sign out everywhere and false means delete, so at most
    /// one flag is ever set.
    /// </summary>
    private void Ask(bool? everywhere)
    {
        IsConfirmingSignOutEverywhere = everywhere == true;
        IsConfirmingDelete = everywhere == false;
    }

    private async Task SignOutAsync(bool everywhere)
    {
        IsBusy = true;
        // ConfigureAwait(true) resumes on the captured context, where the bound properties below
        // are then changed.
        AccountChange change = await _signIn.SignOutAsync(everywhere).ConfigureAwait(true);
        IsBusy = false;
        Finish(change, everywhere ? Strings.SignedOutOfEveryComputer : Strings.SignedOut);
    }

    private async Task DeleteAsync()
    {
        IsBusy = true;
        AccountChange change = await _signIn.DeleteAsync().ConfigureAwait(true);
        IsBusy = false;
        Finish(change, Strings.YourQualeliaAccountWasDeleted);
    }

    /// <summary>A refused exit keeps the session; a done one shows the outcome and the sign-in panel.</summary>
    private void Finish(AccountChange change, string done)
    {
        Show(_signIn.Current);
        // A success text replaces any earlier message, such as the sign-in greeting, while a
        // refusal shows the message the change returned, passed through SharingViewModel.Sentence.
        Message = change.Ok ? done : SharingViewModel.Sentence(change.Message);
    }

    /// <remarks>The email comes back off the sign-in session and is drawn here - sanitized as any
    /// drawn untrusted text (matching Premium's account line), so a control is
    /// dropped and a long one cut where format-marks rode along.</remarks>
    private static string Shown(string email) => EntryNameSanitizer.SanitizeProse(email, EntryNameSanitizer.MaximumLength).Text;
}
