/*
 * Holds a generated password behind a masked length, for a dialog that either stands alone or
 * answers a target field. A private GeneratorViewModel supplies the recipe. Every property change
 * on it calls Regenerate, which fills or clears the held SecretField, raises MaskedLength and
 * Changed, and refreshes the three commands' enabled state. In the target shape the options are
 * copied in from a shared choices object at construction and copied back only on Apply, which
 * hands the held field to the caller's callback before closing. Dispose marks the dialog dead so
 * that late callbacks, Reveal and Copy do nothing, and disposes the held value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>
/// A revealer generates a value and holds it only while shown. Both shapes the dialog
/// takes answer through it – the vault's Register button and a settings "Generate"
/// button – so those reveals read, copy, and close together through one contract
/// instead of two buttons wired side by side.
/// </summary>
internal interface IRevealSource
{
    /// <summary>
    /// The length the masked display shows in place of the characters.
    /// </summary>
    int MaskedLength { get; }

    /// <summary>
    /// Returns the composed value, or null when there is nothing to show.
    /// </summary>
    string? Reveal();

    void Conceal();

    /// <summary>
    /// These default accessors discard handlers, so an implementer that declares no event of its
    /// own never raises Changed; this class declares a real one.
    /// </summary>
    event EventHandler Changed { add { } remove { } }
}

/// <summary>
/// The "Generate Password" dialog: one shared <see cref="GeneratorViewModel"/> (every
/// option persists), a held value with per-character Regenerate, and Copy (a copy, never
/// shows – clipboard discipline). Two shapes share the one dialog and its fixed 320×330
/// view: standalone, where only Cancel applies, and opened to answer against a target –
/// the vault's Register button or a settings "Generate…" button – where Apply moves the
/// held value into the asker (<see cref="Apply"/>: none-held is a no-op, never generates
/// on open or mid-flight), the shared options flow both ways, and the held value is Never
/// stored (Ctrl+C a register-bound value is plain clipboard, honestly).
/// </summary>
internal sealed partial class GeneratePasswordViewModel : ObservableObject, IRevealSource, IDisposable
{
    /// <summary>
    /// The options every Generate Password dialog shares: Register's binding copies the
    /// settings' pair, so Settings→Generator assembles exactly the recipe the vault
    /// dialog produces – one assembly path, two dialog owners.
    /// </summary>
    internal GeneratorViewModel Generator { get; }

    /// <summary>The current generated value (default password recipe): the view's masked
    /// display/Reveal reads its length, Copy copies it.</summary>
    internal SecretField Value { get; }

    /// <summary>
    /// The field the held value applies to, borrowed for the dialog's lifetime – the
    /// settings' per-role field for a settings dialog, the vault's Add/Edit field for a
    /// register one. Null standalone, where <see cref="Applies"/> is false. The dialog
    /// never disposes it: it is the caller's, and its own generated discipline (the
    /// settings field's, via <see cref="SecretField.TakeFrom"/>) decides what Apply
    /// leaves behind.
    /// </summary>
    internal SecretField? Target { get; }

    /// <summary>True when Apply delivers the held value into <see cref="Target"/>.</summary>
    internal bool Applies => _apply is not null;

    /// <summary>True when no Apply takes the held value elsewhere: the standalone shape.
    /// Ctrl+C on a kept value stays plain clipboard – the shape is not secret-looking,
    /// so no guard backs it (the honest stance). Else Copy's secret routing
    /// discipline, unchanged.</summary>
    internal bool KeepsElsewhere => !Applies;

    /// <summary>The held value's length – the view's masked display reads it.</summary>
    public int MaskedLength => Value.MaskedLength;

    public string? Reveal()
    {
        // After Dispose, or before any value is held, nothing is composed and callers get null.
        if (_disposed || !Value.HasValue)
        {
            return null;
        }

        return Value.Compose();
    }

    /// <summary>
    /// Reveal composes the value afresh on each call and stores nothing, so there is no state to
    /// reset here.
    /// </summary>
    public void Conceal() { }

    public void Dispose()
    {
        // Repeat calls return early, so the held field is disposed only once.
        if (_disposed)
        {
            return;
        }

        // The flag is set before Value is disposed, so Regenerate, Reveal and Copy treat the
        // dialog as dead from here on.
        _disposed = true;
        Value.Dispose();
    }

    bool _disposed;

    /// <summary>
    /// The standalone Generate Password dialog (a Main view button): its own shared
    /// options, nothing to apply to.
    /// </summary>
    internal GeneratePasswordViewModel(ClipboardCountdown clipboard, Action close)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(close);
        _clipboard = clipboard;
        _close = close;
        // This shape gets a fresh options set of its own, and nothing is copied in or out.
        Generator = new GeneratorViewModel();
        Value = new SecretField(clipboard);
        // Every knob re-generates live – exactly as the vault register's dialog does –
        // so the shared pane behaves identically everywhere.
        Generator.PropertyChanged += (_, _) => Regenerate();
        // The dialog opens already holding a value, or an empty field when the options yield no
        // recipe.
        Regenerate();
    }

    /// <summary>
    /// The generator opened to answer against a target – the vault Add/Edit Register
    /// button (the PRD's shape) or a settings Entries "Generate…" button: options start
    /// from the shared <paramref name="choices"/> pair (mirrored, not the same object –
    /// the picks travel back on Apply), the held value comes pre-seeded from an existing
    /// generated <paramref name="target"/> – the Edit-dialog reconstitution – and a
    /// generate-before-persistence target (a typed value, an empty field) opens on a
    /// fresh value exactly as an empty dialog would. <paramref name="apply"/> is the
    /// caller's single entry that moves nothing unless the held value was generated: it
    /// applies onto <paramref name="target"/> (register) or copies through its provider
    /// (key) and chooses the shared defaults to write.
    /// </summary>
    internal GeneratePasswordViewModel(
        ClipboardCountdown clipboard,
        GeneratorViewModel choices,
        SecretField target,
        Action<SecretField> apply,
        Action close)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(choices);
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(apply);
        ArgumentNullException.ThrowIfNull(close);
        _clipboard = clipboard;
        _close = close;
        _choices = choices;
        _apply = apply;
        Target = target;
        // A separate instance seeded from choices, so edits here leave the shared options
        // untouched until Apply writes them back.
        Generator = new GeneratorViewModel();
        Generator.TakeChoicesFrom(choices);
        Value = new SecretField(clipboard);
        // The handler is subscribed only after the choices are copied in, so that copy triggers no
        // Regenerate.
        Generator.PropertyChanged += (_, _) => Regenerate();
        // Open-generation discipline: a target that can mint (a vault key) pre-seeds ONLY
        // a value an earlier dialog generated – re-handling is the Edit case, and a
        // Machine-only key simply stays unavailable here (its settings card keeps the
        // unresolved note) – so a typed value or an empty field both open on a fresh one.
        if (target is { IsGenerated: true, HasValue: true })
        {
            Value.TakeFrom(target);
            // Regenerate is skipped on this path, so command states are refreshed here directly.
            NotifyCommands();
            return;
        }

        Regenerate();
    }

    /// <summary>
    /// A generator error disables Regenerate, Copy and Apply together.
    /// </summary>
    bool CanGenerate() => Generator.Error is null;

    // A shared-options-change callback can outlive Dispose (a queued
    // TakeChoicesFrom): dead dialogs ignore it rather than miss on a disposed field.
    [RelayCommand(CanExecute = nameof(CanGenerate))]
    private void Regenerate()
    {
        if (_disposed)
        {
            return;
        }

        // A null recipe means the options cannot produce a value, so the held one is cleared
        // rather than left stale.
        if (Generator.Recipe is { } recipe)
        {
            Value.Generate(recipe);
        }
        else
        {
            Value.Clear();
        }

        // MaskedLength forwards to Value, so its change has to be raised by hand for bindings to
        // re-read it.
        OnPropertyChanged(nameof(MaskedLength));
        Changed?.Invoke(this, EventArgs.Empty);
        NotifyCommands();
    }

    /// <summary>The held value moved (Regenerate, or an open-generation pre-seed done
    /// outside it): the view re-renders its masked length.</summary>
    public event EventHandler? Changed;

    /// <summary>
    /// Runs after every change to the held value, because whether Copy and Apply can run depends on
    /// CanGenerate.
    /// </summary>
    void NotifyCommands()
    {
        RegenerateCommand.NotifyCanExecuteChanged();
        CopyCommand.NotifyCanExecuteChanged();
        ApplyCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand(CanExecute = nameof(CanGenerate))]
    private Task CopyAsync() => _disposed || !Value.HasValue ? Task.CompletedTask : _clipboard.CopyAsync(Value.Compose(), "Generated password");

    /// <summary>
    /// Apply is available only in the target shape, and only while the options are free of errors.
    /// </summary>
    private bool CanApply() => _apply is not null && CanGenerate();

    /// <summary>
    /// The entry shared by the generator's two owners: the register shape's Apply (hold
    /// onto the Add/Edit dialog – nothing leaves the process) and the settings shape's
    /// Apply (the role's field and a config-bound key field both take ownership). Null
    /// standalone, whose own Cancel does the closing – nothing to close the dialog
    /// against.
    /// </summary>
    private readonly Action<SecretField>? _apply;

    [RelayCommand(CanExecute = nameof(CanApply))]
    private void Apply()
    {
        if (_disposed || _apply is null)
        {
            return;
        }

        // The options are written back into the shared set first, so the next dialog opened from
        // it starts with the same picks; the standalone shape has no choices.
        _choices?.TakeChoicesFrom(Generator);
        // The held field itself is passed, and Dispose still disposes it later, so whatever the
        // callback keeps has to be taken during this call.
        _apply(Value);
        // Closing comes last, after both the value and the options have been handed over.
        _close();
    }

    /// <summary>
    /// Closes the dialog: a standalone Cancel, or an ask-shaped Cancel that moves
    /// nothing (a Register's value stays un-generated; a key keeps whatever it already
    /// held). Either way the caller disposes the view model and with it the held value.
    /// </summary>
    [RelayCommand]
    private void Cancel() => _close();

    /// <summary>
    /// Null in the standalone shape; otherwise the shared options that Apply writes back to.
    /// </summary>
    private readonly GeneratorViewModel? _choices;
    readonly ClipboardCountdown _clipboard;
    readonly Action _close;
}
