/*
 * The share dialog (ShareDialogView): sign in once through the embedded AccountSignInViewModel,
 * choose the whole item or one field, an expiry, a view limit and an optional passphrase, then
 * Create makes the link through ShareService (sealed on this machine, only ciphertext sent),
 * copies it with the clipboard countdown and shows it once. A made link can be revoked at once;
 * a failure offers Try again. Done, Cancel and the close button all leave through the close action.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.App.Terms;
using Qualelia.Core;
using Qualelia.Core.Account;
using Qualelia.Core.Sharing;

namespace Qualelia.App.ViewModels;

internal sealed partial class SharingViewModel : IDisposable
{
    private readonly EntryName? _item;
    private readonly ClipboardCountdown? _clipboard;
    private readonly Action? _close;
    private ShareInfo? _made;

    /// <summary>The dialog that shares <paramref name="item"/> of <paramref name="vault"/>.</summary>
    internal SharingViewModel(ShareService service, Vault vault, TimeProvider clock, Action save, EntryName item,
        AccountSignIn signIn, ClipboardCountdown clipboard, Action close, TermsGate? terms = null)
        : this(service, vault, clock, save)
    {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(signIn);
        _item = item;
        _clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
        _close = close ?? throw new ArgumentNullException(nameof(close));
        Title = item.Title;
        Id = item.Uuid ?? item.Title;
        TitleToolTip = item.GroupPath.Length == 0 ? item.Title : item.GroupPath + "/" + item.Title;
        Passphrase = new SecretField(clipboard);
        var entry = vault.Find(item);
        Fields = entry is null ? [] :
        [
            .. SharePayload.Of(entry, vault.Fields(item) ?? [], null, clock.GetUtcNow()).Fields
                .Select(field => new ShareFieldChoice(field.Name, field.Name switch
                {
                    "username" => Strings.Username,
                    "password" => Strings.Password,
                    "url" => Strings.URL,
                    "notes" => Strings.Notes,
                    _ => EntryNameSanitizer.Sanitize(field.Name, EntryNameSanitizer.MaximumLength).Text,
                })),
        ];

        SignIn = new AccountSignInViewModel(signIn, clock, terms);
        NeedsSignIn = signIn.Current is null;
        SignIn.SignedIn += (_, _) => NeedsSignIn = false;

        CreateLinkCommand = new AsyncRelayCommand(CreateAsync);
        RetryCommand = new AsyncRelayCommand(CreateAsync);
        RevokeCommand = new AsyncRelayCommand(RevokeMadeAsync);
        CopyLinkCommand = new AsyncRelayCommand(() => _clipboard.CopyAsync(Link, Strings.ShareLink));
        DoneCommand = new RelayCommand(_close);
        CancelCommand = new RelayCommand(_close);
    }

    internal AccountSignInViewModel? SignIn { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsComposing))]
    internal partial bool NeedsSignIn { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsComposing), nameof(ConfirmCommand))]
    internal partial bool IsMade { get; private set; }

    internal bool IsComposing => !NeedsSignIn && !IsMade;

    /// <summary>Whether leaving now would drop what was typed.</summary>
    internal bool Draft => IsComposing && Passphrase?.HasValue == true;

    internal string Title { get; } = string.Empty;
    internal string Id { get; } = string.Empty;
    internal string TitleToolTip { get; } = string.Empty;

    /// <summary>Share everything the item holds; when off, the first field ticked below.</summary>
    [ObservableProperty] internal partial bool ShareWholeItem { get; set; } = true;

    internal IReadOnlyList<ShareFieldChoice> Fields { get; } = [];

    internal IReadOnlyList<TimeSpan> ExpiryOptions { get; } = [TimeSpan.FromHours(1), TimeSpan.FromDays(1), TimeSpan.FromDays(7)];
    [ObservableProperty] internal partial TimeSpan SelectedExpiry { get; set; } = TimeSpan.FromDays(1);

    internal IReadOnlyList<int> ViewOptions { get; } = [1, 3, 10];
    [ObservableProperty] internal partial int SelectedViews { get; set; } = 1;

    [ObservableProperty] internal partial bool RequirePassphrase { get; set; }

    /// <summary>Who the link is for, as typed; kept in the sender's list only.</summary>
    [ObservableProperty] internal partial string Recipient { get; set; } = string.Empty;

    /// <summary>The passphrase box; sent nowhere, only used to seal.</summary>
    internal SecretField? Passphrase { get; }

    /// <summary>The link, shown once; its key is kept nowhere.</summary>
    [ObservableProperty] internal partial string Link { get; private set; } = string.Empty;

    /// <summary>How often and how long the made link opens.</summary>
    [ObservableProperty] internal partial string Terms { get; private set; } = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasShareError))]
    internal partial string ShareError { get; private set; } = string.Empty;
    internal bool HasShareError => ShareError.Length > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasUnavailable))]
    internal partial string Unavailable { get; private set; } = string.Empty;
    internal bool HasUnavailable => Unavailable.Length > 0;

    /// <summary>The last Create failed: Try again takes its place.</summary>
    [ObservableProperty] internal partial bool Failed { get; private set; }

    internal AsyncRelayCommand? CreateLinkCommand { get; }
    internal AsyncRelayCommand? RetryCommand { get; }
    internal AsyncRelayCommand? RevokeCommand { get; }
    internal AsyncRelayCommand? CopyLinkCommand { get; }
    internal RelayCommand? DoneCommand { get; }
    internal RelayCommand? CancelCommand { get; }

    /// <summary>What Enter does: Done once made, else Create.</summary>
    internal System.Windows.Input.ICommand? ConfirmCommand => IsMade ? DoneCommand : CreateLinkCommand;

    public void Dispose()
    {
        SignIn?.Dispose();
        Passphrase?.Dispose();
    }

    private async Task CreateAsync()
    {
        if (_item is null)
            return;
        ShareError = Unavailable = string.Empty;
        Failed = false;
        var field = ShareWholeItem ? string.Empty : Fields.FirstOrDefault(f => f.IsChecked)?.Name ?? string.Empty;
        using var passphrase = new SecretBuffer();
        if (RequirePassphrase && Passphrase?.Compose() is { } typed)
            passphrase.Append(typed);
        var outcome = await _service.CreateAsync(_vault, new ShareRequest(_item, field, SelectedExpiry, SelectedViews,
            passphrase.Length > 0 ? passphrase : null, Recipient.Trim() is { Length: > 0 } recipient ? recipient : null), CancellationToken.None).ConfigureAwait(true);
        if (!outcome.Ok)
        {
            if (outcome.Failure == ShareFailure.AccountRequired)
                NeedsSignIn = true;
            else if (outcome.Failure is ShareFailure.Unavailable or ShareFailure.Network or ShareFailure.RateLimited)
                Unavailable = Sentence(outcome.Message);
            else
                ShareError = Sentence(outcome.Message);
            Failed = !NeedsSignIn;
            return;
        }
        _save();
        _made = outcome.Info;
        Link = outcome.Link!;
        Terms = UseText.ShareTerms(SelectedViews, SelectedExpiry);
        Passphrase?.Clear();
        IsMade = true;
        await _clipboard!.CopyAsync(Link, Strings.ShareLink).ConfigureAwait(true);
    }

    private async Task RevokeMadeAsync()
    {
        if (_made is null)
            return;
        var (failure, message) = await _service.RevokeAsync(_vault, _made, CancellationToken.None).ConfigureAwait(true);
        if (failure != ShareFailure.None)
        {
            ShareError = Sentence(message);
            return;
        }
        _save();
        _close?.Invoke();
    }
}
