/*
 * The chosen item in the detail pane: its title, username, URL, notes, custom fields and tags as
 * read from the vault, with the commands on it. Secret values (the password, protected fields,
 * the one-time code) are read from the vault when copied or revealed and handed on, never kept.
 * Edit opens an EntryEditViewModel; History, Attachments and Totp are the pane's sections.
 * Writes go through the session and end in Read, which takes the item afresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Notifications;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Totp;

namespace Qualelia.App.ViewModels;

/// <summary>One item, shown and acted on.</summary>
internal sealed partial class EntryDetailViewModel : ObservableObject, IDisposable
{
    private readonly EntriesViewModel _owner;
    private VaultEntry _entry;

    internal EntryDetailViewModel(EntriesViewModel owner, EntryName name)
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(name);
        _owner = owner;
        Name = name;
        _entry = new VaultEntry { Title = name.Title, GroupPath = name.GroupPath };
        History = new EntryHistoryViewModel(this);
        Attachments = new EntryAttachmentsViewModel(Session, name, owner.Picker, problem => _owner.Error = problem, Read);
        Read();
    }

    internal AppVaultSession Session => _owner.Session;
    internal ClipboardCountdown Clipboard => _owner.Clipboard;

    /// <summary>The item, by its group and title.</summary>
    internal EntryName Name { get; private set; }

    internal string DisplayTitle => EntryNameSanitizer.Sanitize(_entry.Title, EntryNameSanitizer.MaximumLength).Text;
    internal string Username => _entry.Username;
    internal string Url => _entry.Url;
    internal string Notes => _entry.Notes;
    internal bool HasPassword => _entry.Password.Length > 0;
    internal int PasswordLength => _entry.Password.Length;

    [ObservableProperty]
    internal partial IReadOnlyList<EntryFieldRow> Fields { get; private set; } = [];

    [ObservableProperty]
    internal partial IReadOnlyList<EntryTagChip> Tags { get; private set; } = [];

    internal bool IsFavorite => Tags.Any(chip => chip.Tag == EntriesViewModel.FavoriteTag);
    internal string FavoriteLabel => IsFavorite ? "Remove from favourites" : "Add to favourites";

    internal EntryHistoryViewModel History { get; }
    internal EntryAttachmentsViewModel Attachments { get; }

    /// <summary>The one-time code row, while the item holds a TOTP setup.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAddTotp))]
    internal partial EntryTotpRow? Totp { get; private set; }

    internal bool CanAddTotp => Totp is null;

    /// <summary>The setup key or otpauth:// link being typed, while Add one time code asks for it.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSettingTotp))]
    internal partial SecretField? TotpDraft { get; private set; }

    internal bool IsSettingTotp => TotpDraft is not null;

    /// <summary>The editor, while it is open.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditing))]
    internal partial EntryEditViewModel? Edit { get; private set; }

    internal bool IsEditing => Edit is not null;

    /// <summary>Raised when the editor gains a new custom field row, so the view can focus its name.</summary>
    internal event EventHandler<EditedFieldRow>? EditedFieldAdded;

    /// <summary>Takes the item afresh from the vault.</summary>
    internal void Read()
    {
        if (Session.Unlocked is not { } vault || vault.Find(Name) is not { } entry)
            return;
        _entry = entry;
        Name = EntryName.Of(entry) with { Uuid = entry.Uuid };
        var fields = vault.Fields(Name) ?? [];
        Fields = [.. fields.Where(field => !TotpSpec.IsSourceField(field.Name)).Select(field => new EntryFieldRow(this, field))];
        Tags = [.. (vault.Tags(Name) ?? []).Select(tag => new EntryTagChip(tag, RemoveTag))];
        Totp?.Dispose();
        Totp = null;
        using (var spec = ReadTotp(vault))
            if (spec is not null)
                Totp = new EntryTotpRow(this, _owner.Clock, UiThread.Post, spec.Digits, spec.Period);
        History.Read();
        Attachments.Read();
        OnPropertyChanged(string.Empty);
    }

    private TotpSpec? ReadTotp(Vault vault) => vault.TotpSpecOf(Name);

    /// <summary>The current one-time code, read from the vault now; null when there is none.</summary>
    internal string? ReadTotpCode()
    {
        if (Session.Unlocked is not { } vault)
            return null;
        using var spec = ReadTotp(vault);
        return spec?.Code(_owner.Clock).Value;
    }

    /// <summary>The value of field <paramref name="field"/>, standard or custom, read now.</summary>
    internal string? ReadField(string field)
    {
        if (Session.Unlocked is not { } vault || vault.Find(Name) is not { } entry)
            return null;
        return field switch
        {
            "Password" => entry.Password,
            "UserName" => entry.Username,
            "URL" => entry.Url,
            _ => vault.Fields(Name)?.FirstOrDefault(held => held.Name == field)?.Value,
        };
    }

    private async Task CopyAsync(string? value, string what, bool secret)
    {
        if (string.IsNullOrEmpty(value))
            return;
        if (secret)
            await Clipboard.CopyAsync(value, what).ConfigureAwait(true);
        else
            await Clipboard.CopyPlainAsync(value, what).ConfigureAwait(true);
        _owner.Activity.Used(Name);
    }

    [RelayCommand]
    private Task CopyPassword() => CopyAsync(ReadField("Password"), "Password", secret: true);

    [RelayCommand]
    private Task CopyUsername() => CopyAsync(Username, "Username", secret: false);

    [RelayCommand]
    private Task CopyUrl() => CopyAsync(Url, "URL", secret: false);

    /// <summary>Copies a KeePass field reference to this item's password.</summary>
    [RelayCommand]
    private Task CopyReference() => CopyAsync(_entry.Uuid is { } uuid ? $"{{REF:P@I:{uuid.ToUpperInvariant()}}}" : null, "Reference", secret: false);

    [RelayCommand]
    private Task CopyTotp() => CopyAsync(ReadTotpCode(), "One-time code", secret: true);

    internal Task CopyFieldAsync(string field) =>
        CopyAsync(ReadField(field), EntryNameSanitizer.Sanitize(field, EntryNameSanitizer.MaximumLength).Text,
            secret: Fields.FirstOrDefault(row => row.Name == field)?.IsProtected ?? true);

    /// <summary>Opens the item's address in the browser.</summary>
    [RelayCommand]
    private void OpenUrl()
    {
        if (Uri.TryCreate(Url, UriKind.Absolute, out var uri) && uri.Scheme is "https" or "http")
            _ = Opener?.Invoke(uri);
    }

    /// <summary>Opens a web address; set by the view from its TopLevel's launcher.</summary>
    internal Func<Uri, Task<bool>>? Opener { get; set; }

    private void Write(Func<Vault, bool> edit, string again)
    {
        var result = Session.Write(edit, changed => changed);
        _owner.Error = result.Outcome == WriteOutcome.NothingToSave ? null : result.Problem(again);
        Read();
        _owner.RefreshChanged();
    }

    [RelayCommand]
    private void ToggleFavorite()
    {
        var starred = IsFavorite;
        Write(vault => starred ? vault.RemoveTags(Name, [EntriesViewModel.FavoriteTag]) : vault.AddTag(Name, EntriesViewModel.FavoriteTag), "try again");
    }

    private void RemoveTag(EntryTagChip chip) => Write(vault => vault.RemoveTags(Name, [chip.Tag]), "remove it again");

    internal void SetProtection(string field, bool protect) =>
        Write(vault => vault.SetFields(Name, [new FieldWrite(field, ReadField(field) ?? string.Empty, protect)]), "try again");

    internal void RemoveField(string field) => Write(vault => vault.RemoveField(Name, field), "remove it again");

    internal void GenerateField(string field)
    {
        using var drawn = new SecretBuffer();
        PasswordGenerator.Append(SecretRecipe.Default, drawn);
        var value = new string(drawn.Value);
        Write(vault => vault.SetFields(Name, [new FieldWrite(field, value, true)]), "generate it again");
    }

    /// <summary>Replaces the password with a newly generated one; the old one stays in history.</summary>
    [RelayCommand]
    private void Rotate()
    {
        var result = Session.Write(vault => EntryRotation.Rotate(vault, Name, SecretRecipe.Default), outcome => outcome == RotateOutcome.Rotated);
        _owner.Error = result.Problem("rotate it again");
        Read();
    }

    [RelayCommand]
    private void GeneratePassword() => Rotate();

    [RelayCommand]
    private void ChangeKind(ItemKind kind) => Write(vault => vault.UpdateEntry(Name, _entry with { Kind = kind }), "try again");

    /// <summary>Stores a TOTP setup key or otpauth:// link on the item; false, with the reason in Error, when it is not one.</summary>
    internal bool SetTotp(string setup)
    {
        var config = TotpSetup.Compose(setup ?? string.Empty, _entry.Title, out var refusal);
        if (config is null)
        {
            _owner.Error = refusal;
            return false;
        }
        Write(vault => vault.SetFields(Name, [new FieldWrite(TotpSpec.OtpField, config, true)]), "add it again");
        return Totp is not null;
    }

    /// <summary>Asks for the setup key or otpauth:// link (Item › Add one time code).</summary>
    [RelayCommand]
    private void BeginSetTotp()
    {
        TotpDraft?.Dispose();
        TotpDraft = new SecretField(Clipboard);
    }

    /// <summary>Stores what was typed; a refusal stays in Error and the question stays open.</summary>
    [RelayCommand]
    private void SaveTotp()
    {
        if (TotpDraft is { } typed && SetTotp(typed.Compose() ?? string.Empty))
            CancelTotp();
    }

    [RelayCommand]
    private void CancelTotp()
    {
        TotpDraft?.Dispose();
        TotpDraft = null;
    }

    [RelayCommand]
    private void RemoveTotp() => Write(vault => (vault.Fields(Name) ?? []).Where(field => TotpSpec.IsSourceField(field.Name)).ToList() is { Count: > 0 } held
        && vault.SetFields(Name, [.. held.Select(field => new FieldWrite(field.Name, null))]), "remove it again");

    [RelayCommand]
    private void BeginAddField()
    {
        BeginEdit();
        if (Edit?.AddField() is { } row)
            EditedFieldAdded?.Invoke(this, row);
    }

    [RelayCommand]
    private void BeginEdit()
    {
        if (Edit is not null || Session.Unlocked is not { } vault)
            return;
        Edit = new EntryEditViewModel(this, _entry, vault.Fields(Name) ?? [], vault.Tags(Name) ?? [], Clipboard, Closed);
    }

    /// <summary>Opens the editor, as the Edit button and menu item do.</summary>
    internal IRelayCommand EditCommand => BeginEditCommand;

    private void Closed(bool saved)
    {
        Edit?.Dispose();
        Edit = null;
        if (saved)
        {
            Read();
            _owner.RefreshChanged();
        }
    }

    /// <summary>The history's revision passwords, read when copied or revealed.</summary>
    internal string? ReadRevisionPassword(int index) =>
        Session.Unlocked?.ReadHistory(Name)?.FirstOrDefault(revision => revision.Index == index)?.Fields.Password;

    /// <summary>Makes revision <paramref name="index"/> the item's current state.</summary>
    internal void RestoreRevision(int index) => Write(vault => vault.RestoreRevision(Name, index), "restore it again");

    internal void Renamed(EntryName name) => Name = name;

    public void Dispose()
    {
        Totp?.Dispose();
        TotpDraft?.Dispose();
        Edit?.Dispose();
        Attachments.Dispose();
    }
}
