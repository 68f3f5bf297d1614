/*
 * A secret value being typed, pasted or generated, kept in a SecretBuffer rather than a string:
 * MaskedInput types into it as its Sink, Compose hands the text out only when asked, and Dispose
 * wipes it. IsGenerated tells a generated value from one the person typed; TakeFrom moves another
 * field's value (and that tell) here. Note says what the last paste did when it did not paste.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.ViewModels;
using Qualelia.Core;

namespace Qualelia.App.Clipboard;

/// <summary>One masked secret field's value.</summary>
internal sealed class SecretField : ObservableObject, ISecretSink, IDisposable
{
    private readonly ClipboardCountdown _clipboard;
    private SecretBuffer _value = new();
    private bool _disposed;

    internal SecretField(ClipboardCountdown clipboard)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        _clipboard = clipboard;
    }

    internal bool HasValue => !_disposed && _value.Length > 0;

    /// <summary>How many dots the masked field shows.</summary>
    internal int MaskedLength => _disposed ? 0 : _value.Length;

    /// <summary>Whether the value was generated rather than typed or pasted.</summary>
    internal bool IsGenerated { get; private set; }

    /// <summary>No secret text is held any more.</summary>
    internal bool IsZeroed => _disposed || _value.Length == 0;

    /// <summary>What the last paste did, when it put nothing in; empty otherwise.</summary>
    internal string Note { get; private set; } = string.Empty;

    /// <summary>The sentence for a paste that did not paste.</summary>
    internal static string NoteFor(PasteOutcome outcome) => outcome switch
    {
        PasteOutcome.Pasted => string.Empty,
        PasteOutcome.Empty => "The clipboard holds no text.",
        PasteOutcome.Refused => "That text can't go in here.",
        _ => "The clipboard couldn't be read.",
    };

    /// <summary>The value as text, or null when there is none.</summary>
    internal string? Compose() => HasValue ? new string(_value.Value) : null;

    public void Type(char value)
    {
        if (_disposed)
            return;
        _value.Append([value]);
        Changed(generated: false);
    }

    public void Backspace()
    {
        if (!HasValue)
            return;
        Replace(_value.Value[..^1], generated: false);
    }

    public void Clear()
    {
        if (_disposed)
            return;
        Replace([], generated: false);
    }

    public async Task Paste()
    {
        if (_disposed)
            return;
        var pasted = new SecretBuffer();
        var outcome = await _clipboard.TryPasteLinesIntoAsync(pasted).ConfigureAwait(true);
        Note = NoteFor(outcome);
        if (outcome == PasteOutcome.Pasted && !_disposed)
        {
            // A pasted secret is one line: the first line of what was copied.
            var text = pasted.Value;
            var end = text.IndexOfAny('\r', '\n');
            _value.Append(end >= 0 ? text[..end] : text);
            Changed(generated: false);
        }
        pasted.Dispose();
        OnPropertyChanged(nameof(Note));
    }

    /// <summary>Replaces the value with one drawn from <paramref name="recipe"/>.</summary>
    internal void Generate(SecretRecipe recipe)
    {
        if (_disposed)
            return;
        var drawn = new SecretBuffer();
        PasswordGenerator.Append(recipe, drawn);
        Swap(drawn, generated: true);
    }

    /// <summary>Takes a copy of <paramref name="other"/>'s value and its generated tell.</summary>
    internal void TakeFrom(SecretField other)
    {
        ArgumentNullException.ThrowIfNull(other);
        if (_disposed || ReferenceEquals(other, this))
            return;
        Replace(other._disposed ? [] : other._value.Value, other.IsGenerated);
    }

    private void Replace(ReadOnlySpan<char> text, bool generated)
    {
        var next = new SecretBuffer();
        next.Append(text);
        Swap(next, generated);
    }

    private void Swap(SecretBuffer next, bool generated)
    {
        var old = _value;
        _value = next;
        old.Dispose();
        Changed(generated);
    }

    private void Changed(bool generated)
    {
        IsGenerated = generated && _value.Length > 0;
        OnPropertyChanged(nameof(HasValue));
        OnPropertyChanged(nameof(MaskedLength));
        OnPropertyChanged(nameof(IsGenerated));
        OnPropertyChanged(nameof(IsZeroed));
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        _value.Dispose();
        Changed(generated: false);
    }
}
