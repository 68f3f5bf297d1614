/*
 * One custom field of the item shown in the detail pane: its name, whether it is protected, and
 * its value for an unprotected field. A protected value is read from the vault only when copied
 * or revealed (the owner's ReadField), never held here. The commands copy, protect or unprotect,
 * and remove the field through the owning EntryDetailViewModel.
 */
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>A custom field row of the detail pane.</summary>
internal sealed class EntryFieldRow
{
    private readonly EntryDetailViewModel _owner;

    internal EntryFieldRow(EntryDetailViewModel owner, EntryField field)
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(field);
        _owner = owner;
        Name = field.Name;
        IsProtected = field.IsProtected;
        IsReadOnly = field.IsReadOnly;
        Value = field.IsProtected ? null : field.Value;
        MaskedLength = field.IsProtected ? field.Value.Length : 0;
        CopyValueCommand = new AsyncRelayCommand(() => owner.CopyFieldAsync(Name));
        ToggleProtectionCommand = new RelayCommand(() => owner.SetProtection(Name, !IsProtected), () => !IsReadOnly);
        RemoveCommand = new RelayCommand(() => owner.RemoveField(Name), () => !IsReadOnly);
        GenerateCommand = new RelayCommand(() => owner.GenerateField(Name), () => !IsReadOnly);
    }

    internal string Name { get; }
    internal string DisplayName => EntryNameSanitizer.Sanitize(Name, EntryNameSanitizer.MaximumLength).Text;
    internal bool IsProtected { get; }
    internal bool IsReadOnly { get; }

    /// <summary>The value of an unprotected field; null for a protected one.</summary>
    internal string? Value { get; }

    internal int MaskedLength { get; }

    internal string ProtectionHeader => IsProtected ? "Show as plain text" : "Hide as a secret";

    internal AsyncRelayCommand CopyValueCommand { get; }
    internal RelayCommand ToggleProtectionCommand { get; }
    internal RelayCommand RemoveCommand { get; }
    internal RelayCommand GenerateCommand { get; }
}
