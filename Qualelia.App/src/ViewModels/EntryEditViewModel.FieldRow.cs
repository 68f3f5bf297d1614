/*
 * Holds one custom field row of the entry editor and reduces it to a FieldEdit, or to null when
 * nothing needs saving. The constructor records the field as it was opened, then routes changes to
 * Value, Name and IsProtected into the shared changed callback. NameProblem, IsChanged,
 * HoldsTyping and ToEdit all compare the live state against that opened snapshot.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One editable custom field: its name, a protect flag, and the value staged
/// as a composition of reveal, append, or replace. Knows how to turn the
/// row into the core's field edit. A row built for a name already on the
/// entry remembers it, which is what lets a rename arrive as one edit
/// instead of a removal followed by an addition.
/// </summary>
internal sealed partial class EditedFieldRow : ObservableObject, IDisposable
{
    private readonly bool _openedProtected;

    internal EditedFieldRow(EntryField? field, ClipboardCountdown clipboard,
        Action changed, Action<EditedFieldRow> remove, Action<SecretField> generate)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(changed);
        ArgumentNullException.ThrowIfNull(remove);
        ArgumentNullException.ThrowIfNull(generate);
        OpenedName = field?.Name;
        Name = field?.Name ?? string.Empty;
        // A row with no field starts protected.
        _openedProtected = field?.IsProtected ?? true;
        IsProtected = _openedProtected;
        IsReadOnly = field?.IsReadOnly ?? false;
        Value = new SecretField(clipboard);
        // Value changes also re-raise the name problem, because IsUntouched depends on
        // Value.HasValue.
        Value.PropertyChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(NameProblem));
            OnPropertyChanged(nameof(HasNameProblem));
            changed();
        };
        // Filtering by property name keeps the derived NameProblem notifications from calling
        // changed again, so a rename calls it once.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(Name) or nameof(IsProtected))
            {
                changed();
            }
        };
        RemoveCommand = new RelayCommand(() => remove(this), () => IsWritable);
        GenerateCommand = new RelayCommand(() => generate(Value), () => IsWritable);
    }

    internal string? OpenedName { get; }
    internal bool IsNew => OpenedName is null;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NameProblem), nameof(HasNameProblem), nameof(DisplayName))]
    internal partial string Name { get; set; }

    [ObservableProperty] internal partial bool IsProtected { get; set; }
    internal bool IsReadOnly { get; }

    internal bool IsWritable => !IsReadOnly;

    internal SecretField Value { get; }

    /// <summary>
    /// For existing fields an empty value means keep the stored one, which the placeholder shows.
    /// </summary>
    internal string? ValuePlaceholder => IsNew ? null : Strings.Unchanged;

    internal string DisplayName
    {
        get
        {
            // Falls back to the opened name, then to "new field", so blanking the name of "PIN"
            // still displays "PIN".
            var name = Name.Trim().Length > 0 ? Name.Trim() : OpenedName ?? "new field";
            return EntryNameSanitizer.Sanitize(name, maximumLength: EntryNameSanitizer.MaximumLength).Text;
        }
    }

    internal string? NameProblem
    {
        get
        {
            // A blank row just added reports no problem until the user types something into it.
            if (IsReadOnly || IsUntouched)
            {
                return null;
            }

            var name = Name.Trim();
            if (name.Length == 0)
            {
                return "A field needs a name.";
            }

            return FieldNameRules.IsWritable(name, out var reason)
                ? null
                : char.ToUpperInvariant(reason[0]).ToString() + reason[1..] + ".";
        }
    }

    internal bool HasNameProblem => NameProblem is not null;

    private bool IsUntouched => IsNew && Name.Trim().Length == 0 && !Value.HasValue;
    /// <summary>
    /// Names are compared trimmed, so trailing spaces alone do not count as a rename.
    /// </summary>
    internal bool IsChanged => IsNew
        || Name.Trim() != OpenedName
        || IsProtected != _openedProtected
        || Value.HasValue;

    /// <summary>
    /// For a new row, a generated value alone is not typing: a blank name with a generated value
    /// gives false.
    /// </summary>
    internal bool HoldsTyping => !IsNew ? IsChanged
        : Name.Trim().Length > 0 || (Value.HasValue && !Value.IsGenerated);

    internal RelayCommand RemoveCommand { get; }
    internal RelayCommand GenerateCommand { get; }

    internal FieldEdit? ToEdit()
    {
        if (IsReadOnly || IsUntouched || !IsChanged)
        {
            return null;
        }

        var name = Name.Trim();
        // OpenedName is null for additions. The value is sent only when staged or new, and the
        // protect flag only when new or toggled. Null leaves that part unchanged.
        return new FieldEdit(OpenedName, name, Value.HasValue || IsNew ? Value.Compose() : null,
            IsNew || IsProtected != _openedProtected ? IsProtected : null);
    }

    public void Dispose() => Value.Dispose();
}
