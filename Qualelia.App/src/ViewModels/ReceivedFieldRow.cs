/*
 * Shows one ShareField. The four standard field names get localised labels, and any other name is
 * sanitised to 128 characters. A protected value shows as empty text. An unprotected one is
 * sanitised to 512 characters for display, while copying and Reveal both use the raw Value. Forget
 * drops the field, so later copies do nothing and Reveal returns null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.Core;
using Qualelia.Core.Sharing;

namespace Qualelia.App.ViewModels;

/// <summary>One shared field — its label, its value, and what showing and copying it mean.</summary>
internal sealed class ReceivedFieldRow : ObservableObject, IRevealSource
{
    private readonly ClipboardCountdown _clipboard;
    private readonly bool _standard;
    private ShareField? _field;

    internal ReceivedFieldRow(ShareField field, ClipboardCountdown clipboard)
    {
        _field = field;
        _clipboard = clipboard;
        Name = field.Name;
        Label = field.Name switch
        {
            "username" => Strings.Username,
            "password" => Strings.Password,
            "url" => Strings.URL,
            "notes" => Strings.Notes,
            _ => EntryNameSanitizer.Sanitize(field.Name, EntryNameSanitizer.MaximumLength).Text,
        };
        IsProtected = field.Protected;
        _standard = field.IsStandard;
        Shown = field.Protected
            ? string.Empty
            : DisplayTextSanitizer.Sanitize(field.Value, DisplayTextSanitizer.MaximumLength).Text;
        // _field is read when the command runs, not when it is built, so after Forget the copy
        // completes without touching the clipboard.
        CopyCommand = new AsyncRelayCommand(() => _field is { } bound
            ? _clipboard.CopyAsync(bound.Value, Label)
            : Task.CompletedTask);
    }

    internal string Name { get; }

    internal string Label { get; }

    /// <summary>How the label is spoken: a standard field's label in lower case.</summary>
    internal string Spoken => _standard ? Label.ToLower(System.Globalization.CultureInfo.CurrentCulture) : Label;

    internal bool IsProtected { get; }

    internal string Shown { get; private set; }

    internal AsyncRelayCommand CopyCommand { get; }

    internal ShareField? Field => _field;

    /// <summary>How many mask characters stand in for a hidden value, whatever its real length.</summary>
    public int MaskedLength => 12;

    public string? Reveal()
    {
        // Returns the unsanitised value, or null once Forget has run.
        return _field?.Value;
    }

    /// <summary>
    /// Does nothing, since Reveal keeps no copy of the value in this class.
    /// </summary>
    public void Conceal()
    {
    }

    /// <summary>Discards the value; the labels outlive it.</summary>
    internal void Forget()
    {
        // Shown is cleared here as well, so an unprotected value stops being displayed along with
        // the field.
        _field = null;
        Shown = string.Empty;
        OnPropertyChanged(nameof(Shown));
    }
}
