/*
 * The sign-in panel over AccountSignIn, shared by Account settings and both share dialogs: an
 * email address, then the six-digit code the mail brings. Sending starts the sign-in (after the
 * terms, when a gate is given) and a wait that collects the account however the sign-in is
 * confirmed: by the code typed here or by the mailed link opened on this computer. SignedIn fires
 * once the account is kept. Dispose stops the wait and puts the open sign-in down; Cancel does so
 * and asks for the address again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.Terms;
using Qualelia.Core.Account;

namespace Qualelia.App.ViewModels;

/// <summary>Sign in with a verification code you got by email.</summary>
internal sealed partial class AccountSignInViewModel : ObservableObject, IDisposable
{
    private readonly AccountSignIn _signIn;
    private readonly TimeProvider _clock;
    private readonly TermsGate? _terms;
    private CancellationTokenSource? _waiting;

    internal AccountSignInViewModel(AccountSignIn signIn, TimeProvider clock, TermsGate? terms)
    {
        ArgumentNullException.ThrowIfNull(signIn);
        ArgumentNullException.ThrowIfNull(clock);
        _signIn = signIn;
        _clock = clock;
        _terms = terms;
        SendSignInCodeCommand = new AsyncRelayCommand(SendAsync, () => !IsWaiting && Email.Trim().Length > 0);
        SendAgainCommand = new AsyncRelayCommand(SendAsync, () => IsWaiting);
        ConfirmCodeCommand = new AsyncRelayCommand(ConfirmAsync, () => IsWaiting && Code.Trim().Length > 0);
        CancelCommand = new RelayCommand(() => { Dispose(); Login = null; });
    }

    /// <summary>Raised once the account is kept on this computer.</summary>
    internal event EventHandler<SignedInAccount>? SignedIn;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(SendSignInCodeCommand))]
    internal partial string Email { get; set; } = string.Empty;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ConfirmCodeCommand))]
    internal partial string Code { get; set; } = string.Empty;

    /// <summary>The sign-in sent and not yet finished; null while the address is being entered.</summary>
    [ObservableProperty,
     NotifyPropertyChangedFor(nameof(IsWaiting), nameof(IsAwaitingCode), nameof(IsEnteringEmail), nameof(LinkSent), nameof(CanSendLink)),
     NotifyCanExecuteChangedFor(nameof(SendSignInCodeCommand), nameof(SendAgainCommand), nameof(ConfirmCodeCommand))]
    private partial LoginStarted? Login { get; set; }

    /// <summary>A sign-in was sent and waits for its code or link.</summary>
    internal bool IsWaiting => Login is not null;
    internal bool IsAwaitingCode => IsWaiting;
    internal bool IsEnteringEmail => !IsWaiting;

    /// <summary>The share dialog's names for the same states and commands.</summary>
    internal bool LinkSent => IsWaiting;
    internal bool CanSendLink => !IsWaiting;
    internal IAsyncRelayCommand SendLinkCommand => SendSignInCodeCommand;
    internal IAsyncRelayCommand SendCommand => SendSignInCodeCommand;

    [ObservableProperty] internal partial string WaitingMessage { get; private set; } = string.Empty;
    [ObservableProperty] internal partial string ExpiresMessage { get; private set; } = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))]
    internal partial string? Error { get; private set; }

    internal bool HasError => !string.IsNullOrEmpty(Error);

    internal AsyncRelayCommand SendSignInCodeCommand { get; }
    internal AsyncRelayCommand SendAgainCommand { get; }
    internal AsyncRelayCommand ConfirmCodeCommand { get; }

    /// <summary>Puts the sent sign-in down and asks for the address again.</summary>
    internal RelayCommand CancelCommand { get; }

    public void Dispose()
    {
        _waiting?.Cancel();
        if (Login is { } login)
            _signIn.Abandon(login);
    }

    private async Task SendAsync()
    {
        if (_terms is not null && !await _terms.AgreedFirstAsync(Strings.AgreeingSendsYourSignInLink).ConfigureAwait(true))
            return;
        Error = null;
        var (login, message) = await _signIn.StartAsync(Email, CancellationToken.None).ConfigureAwait(true);
        if (login is null)
        {
            Error = SharingViewModel.Sentence(message);
            return;
        }
        _waiting?.Cancel();
        _waiting = new CancellationTokenSource();
        Code = string.Empty;
        Login = login;
        WaitingMessage = UseText.SignInWaiting(Email.Trim());
        ExpiresMessage = UseText.SignInExpiresIn(login.ExpiresAt - _clock.GetUtcNow());
        _ = CollectAsync(login, _waiting.Token);
    }

    /// <summary>Waits for the sign-in to be confirmed by code or link, outside the command so its button is free again.</summary>
    private async Task CollectAsync(LoginStarted login, CancellationToken ct) =>
        Finish(await _signIn.WaitAsync(login, ct).ConfigureAwait(true), login);

    private async Task ConfirmAsync()
    {
        if (Login is not { } login)
            return;
        Error = null;
        var outcome = await _signIn.ConfirmCodeAsync(login, Code, CancellationToken.None).ConfigureAwait(true);
        switch (outcome.End)
        {
            case SignInLinkEnd.SignedIn:
                Finish(new SignInOutcome(SignInEnd.SignedIn, outcome.Account, string.Empty), login);
                break;
            case SignInLinkEnd.Expired:
                Finish(new SignInOutcome(SignInEnd.Expired, null, string.Empty), login);
                break;
            case SignInLinkEnd.WrongCode or SignInLinkEnd.Failed:
                Error = SharingViewModel.Sentence(outcome.Message);
                break;
        }
        // Confirmed: the running wait collects the account and finishes.
    }

    /// <summary>Ends the sign-in <paramref name="login"/> once, however it ended.</summary>
    private void Finish(SignInOutcome outcome, LoginStarted login)
    {
        if (!ReferenceEquals(Login, login) || outcome.End == SignInEnd.Cancelled)
            return;
        Login = null;
        _waiting?.Cancel();
        switch (outcome.End)
        {
            case SignInEnd.SignedIn when outcome.Account is { } account:
                SignedIn?.Invoke(this, account);
                break;
            case SignInEnd.Expired:
                Error = Strings.TheSignInLinkExpiredSendAnother;
                break;
            default:
                Error = SharingViewModel.Sentence(outcome.Message);
                break;
        }
    }
}
