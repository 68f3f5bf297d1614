/*
 * Models for the new-entry form: save-location choices, addable field options, and custom fields
 * holding plain or protected values that clear a name problem on rename, report unsaved input, and
 * remove themselves through an owner-supplied callback.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;

namespace Qualelia.App.ViewModels;

internal sealed record SaveInChoice(AppVaultSession Session, string Account, string Vault)
{
    internal string Label => Account + " › " + Vault;

    /// <summary>
    /// Returning Label lets controls that show items through ToString display "Account › Vault".
    /// </summary>
    public override string ToString() => Label;
}

internal sealed record NewItemFieldOption(NewItemField Field, string Label, string Icon);

internal sealed partial class NewItemCustomField : ObservableObject, IDisposable
{
    private readonly Action<NewItemCustomField> _remove;
    private readonly string _presetName;

    internal NewItemCustomField(bool isProtected, Action<NewItemCustomField> remove, ClipboardCountdown clipboard,
        string presetName = "")
    {
        IsProtected = isProtected;
        _remove = remove;
        _presetName = presetName;
        Name = presetName;
        Secret = new SecretField(clipboard);
        // The command only hands this field to the owner's callback; the owner decides how removal
        // happens.
        RemoveCommand = new RelayCommand(() => _remove(this));
    }

    internal bool IsProtected { get; }

    internal string Kind => IsProtected ? "Protected field" : "Custom field";

    internal string Spoken => Name.Trim().Length > 0 ? Name.Trim() : Kind;

    internal bool IsPreset => _presetName.Length > 0;

    /// <summary>
    /// Preset "PIN" with name "PIN" and no value is untouched; typing a value or renaming makes it
    /// false.
    /// </summary>
    internal bool IsUntouchedPreset => _presetName.Length > 0 && Name == _presetName && !HasValue;

    private bool HasValue => IsProtected ? Secret.HasValue : Value.Length > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNameProblem), nameof(Spoken))]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _value = string.Empty;

    internal SecretField Secret { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNameProblem))]
    private string? _nameProblem;

    internal bool HasNameProblem => NameProblem is not null;

    internal RelayCommand RemoveCommand { get; }

    /// <summary>
    /// A renamed trimmed name or real input counts, but a generated secret alone does not.
    /// </summary>
    internal bool HoldsDraft => Name.Trim() != _presetName || (IsProtected ? Secret.HasValue && !Secret.IsGenerated
        : Value.Length > 0);

    /// <summary>
    /// Any rename clears the earlier problem, which also refreshes HasNameProblem.
    /// </summary>
    partial void OnNameChanged(string value) => NameProblem = null;

    /// <summary>
    /// The owner must call this when discarding the field so the secret is disposed.
    /// </summary>
    public void Dispose() => Secret.Dispose();
}
