/*
 * The Scoped Tokens page: the vault's tokens (name, preview, scope, when each stops), the "New
 * token" form (a name, a scope read:project/stage/KEY or *, 7, 30 or 90 days), the token made,
 * shown once to reveal and copy until Done, and Revoke, which asks first. Tokens are made and
 * revoked through the session, which saves the vault, so the pipe honours the change at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.Core.Tokens;

namespace Qualelia.App.ViewModels;

/// <summary>The scoped tokens page.</summary>
internal sealed partial class ScopedTokensViewModel : ObservableObject
{
    private readonly AppVaultSession _session;
    private readonly ClipboardCountdown? _clipboard;

    internal ScopedTokensViewModel(AppVaultSession session, ClipboardCountdown? clipboard = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        _session = session;
        _clipboard = clipboard;
        Read();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    internal partial IReadOnlyList<ScopedTokenRow> Tokens { get; private set; } = [];

    internal bool IsEmpty => Tokens.Count == 0;

    internal bool CanStartNew => !IsFormOpen && !HasMinted;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStartNew))]
    internal partial bool IsFormOpen { get; private set; }

    [ObservableProperty]
    internal partial string TokenName { get; set; } = string.Empty;

    [ObservableProperty]
    internal partial string Scope { get; set; } = string.Empty;

    /// <summary>How long the new token lasts: "7d", "30d" or "90d".</summary>
    [ObservableProperty]
    internal partial string Expiry { get; private set; } = "30d";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNameProblem))]
    internal partial string? NameProblem { get; private set; }

    internal bool HasNameProblem => NameProblem is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasScopeProblem))]
    internal partial string? ScopeProblem { get; private set; }

    internal bool HasScopeProblem => ScopeProblem is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFormError))]
    internal partial string? FormError { get; private set; }

    internal bool HasFormError => FormError is not null;

    /// <summary>What Esc would drop from the open form, for the shell's discard prompt.</summary>
    internal Func<string?> Draft => () => TokenName.Length > 0 || Scope.Length > 0 ? "the new token" : null;

    /// <summary>The token just made, shown this once.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMinted), nameof(CanStartNew))]
    internal partial MintedToken? Minted { get; private set; }

    internal bool HasMinted => Minted is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    internal partial string? Error { get; private set; }

    internal bool HasError => Error is not null;

    [RelayCommand]
    private void StartNew()
    {
        (TokenName, Scope, Expiry, NameProblem, ScopeProblem, FormError) = (string.Empty, string.Empty, "30d", null, null, null);
        IsFormOpen = true;
    }

    /// <summary>Token › New Token…: the form, opened.</summary>
    [RelayCommand]
    private void OpenForm() => StartNew();

    [RelayCommand]
    private void Cancel() => IsFormOpen = false;

    [RelayCommand]
    private void SetExpiry(string days) => Expiry = days;

    [RelayCommand]
    private void Create()
    {
        var name = TokenName.Trim();
        NameProblem = name.Length == 0 ? "Give the token a name."
            : Tokens.Any(row => string.Equals(row.Name, name, StringComparison.Ordinal)) ? $"A token called {name} already exists." : null;
        ScopeProblem = ScopedTokens.IsScope(Scope, out var problem) ? null : problem;
        if (NameProblem is not null || ScopeProblem is not null)
            return;
        var days = int.Parse(Expiry.TrimEnd('d'), System.Globalization.CultureInfo.InvariantCulture);
        var made = _session.Write(vault => ScopedTokens.Mint(vault, name, Scope, TimeSpan.FromDays(days), _session.Clock, out _), _ => true);
        FormError = made.Problem("create it again");
        if (FormError is not null)
            return;
        IsFormOpen = false;
        Minted = new MintedToken(made.Value);
        Read();
    }

    [RelayCommand]
    private async Task Copy()
    {
        if (Minted is { } minted && _clipboard is not null)
            await _clipboard.CopyAsync(minted.Token, "the token");
    }

    /// <summary>Lets the token go from the screen for good.</summary>
    [RelayCommand]
    private void Done() => Minted = null;

    [RelayCommand]
    private void AskRevoke(ScopedTokenRow? row) =>
        Tokens = [.. Tokens.Select(each => each with { IsConfirmingRevoke = row is not null && each.Id == row.Id })];

    [RelayCommand]
    private void CancelRevoke() => Tokens = [.. Tokens.Select(each => each with { IsConfirmingRevoke = false })];

    [RelayCommand]
    private void ConfirmRevoke(ScopedTokenRow? row)
    {
        if (row is null)
            return;
        Error = _session.Write(vault => ScopedTokens.Revoke(vault, row.Id), revoked => revoked).Problem("revoke it again");
        Read();
    }

    private void Read()
    {
        var now = _session.Clock.GetUtcNow();
        Tokens = _session.Unlocked is { } vault
            ? [.. ScopedTokens.List(vault).Select(token => new ScopedTokenRow(token.Id, token.Name, token.Preview, token.Scope,
                token.Expires <= now ? "Expired" : token.Expires.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentCulture),
                token.Expires <= now))]
            : [];
    }

    /// <summary>A token made this once: revealed and copied from here, kept nowhere else.</summary>
    internal sealed class MintedToken(string token) : IRevealSource
    {
        internal string Token { get; } = token;

        public int MaskedLength => 24;

        public string? Reveal() => Token;

        public void Conceal()
        {
        }
    }
}
