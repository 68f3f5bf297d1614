/*
 * Copies to the clipboard and, for a secret, counts down and clears it again. CopyAsync puts the
 * value on, counts Landings, and starts the countdown; when it ends (or on Clear now) the
 * clipboard is emptied only if it still holds what was copied (ClipboardClear.Should), so a later
 * copy by the person is left alone. Only a hash of the copied text is kept. CopyPlainAsync copies
 * what is no secret and starts no countdown. The ticks come from the TimeProvider and are handed
 * to the synchronization context the countdown was made on, when there is one.
 */
using System.Security.Cryptography;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.Core;
using Qualelia.Core.Clipboard;

namespace Qualelia.App.Clipboard;

/// <summary>The clipboard with a countdown that clears what a secret copy left there.</summary>
internal sealed partial class ClipboardCountdown : ObservableObject, IDisposable
{
    private readonly IAppClipboard _clipboard;
    private readonly TimeProvider _clock;
    private readonly SynchronizationContext? _context;
    private ITimer? _timer;
    private byte[]? _copied;
    private bool _disposed;

    internal ClipboardCountdown(IAppClipboard clipboard, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        _clipboard = clipboard;
        _clock = clock ?? TimeProvider.System;
        _context = SynchronizationContext.Current;
    }

    /// <summary>How long a copied secret stays on the clipboard.</summary>
    internal TimeSpan Window { get; set; } = ClipboardClear.DefaultWindow;

    /// <summary>How many copies reached the clipboard so far.</summary>
    internal int Landings { get; private set; }

    /// <summary>Why the last copy did not reach the clipboard, or null.</summary>
    [ObservableProperty]
    internal partial string? Failure { get; private set; }

    /// <summary>What the last copy was, as the status line says it ("Password copied").</summary>
    [ObservableProperty]
    internal partial string? Copied { get; private set; }

    /// <summary>Whole seconds until the clipboard clears; 0 while nothing counts.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCounting), nameof(CountdownText))]
    [NotifyCanExecuteChangedFor(nameof(ClearNowCommand))]
    internal partial int SecondsLeft { get; private set; }

    internal bool IsCounting => SecondsLeft > 0;

    internal string CountdownText => IsCounting ? Strings.ClearsInValueS.Replace("value", SecondsLeft.ToString(System.Globalization.CultureInfo.CurrentCulture), StringComparison.Ordinal) : string.Empty;

    /// <summary>Copies a secret: it leaves the clipboard when the countdown ends.</summary>
    internal async Task CopyAsync(string value, string what)
    {
        if (_disposed || !await PutAsync(value, what).ConfigureAwait(true))
            return;
        _copied = SHA256.HashData(Encoding.UTF8.GetBytes(value));
        _timer?.Dispose();
        SecondsLeft = Math.Max(1, (int)Math.Ceiling(Window.TotalSeconds));
        _timer = _clock.CreateTimer(_ => OnContext(Tick), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    /// <summary>Copies what is no secret; nothing counts down.</summary>
    internal async Task CopyPlainAsync(string value, string what)
    {
        if (!_disposed)
            await PutAsync(value, what).ConfigureAwait(true);
    }

    /// <summary>Reads the clipboard's text into <paramref name="into"/>, line breaks and all.</summary>
    internal async Task<PasteOutcome> TryPasteLinesIntoAsync(SecretBuffer into)
    {
        ArgumentNullException.ThrowIfNull(into);
        string? text;
        try
        {
            text = await _clipboard.GetTextAsync().ConfigureAwait(true);
        }
        catch (Exception)
        {
            return PasteOutcome.Unavailable;
        }
        if (string.IsNullOrEmpty(text))
            return PasteOutcome.Empty;
        if (into.IsZeroed)
            return PasteOutcome.Refused;
        into.Append(text.AsSpan());
        return PasteOutcome.Pasted;
    }

    /// <summary>Ends the countdown now and clears what the copy left.</summary>
    [RelayCommand(CanExecute = nameof(IsCounting))]
    private Task ClearNow() => ClearAsync();

    private async Task<bool> PutAsync(string value, string what)
    {
        ArgumentNullException.ThrowIfNull(value);
        try
        {
            await _clipboard.SetTextAsync(value).ConfigureAwait(true);
        }
        catch (Exception e)
        {
            Failure = $"{what} couldn't be copied: {e.Message}";
            return false;
        }
        Landings++;
        Failure = null;
        Copied = $"{what} copied";
        return true;
    }

    private void Tick()
    {
        if (_disposed || SecondsLeft <= 0)
            return;
        SecondsLeft--;
        if (SecondsLeft == 0)
            _ = ClearAsync();
    }

    private async Task ClearAsync()
    {
        _timer?.Dispose();
        _timer = null;
        SecondsLeft = 0;
        var expected = _copied;
        _copied = null;
        if (expected is null)
            return;
        bool read = true;
        byte[] current = [];
        try
        {
            current = SHA256.HashData(Encoding.UTF8.GetBytes(await _clipboard.GetTextAsync().ConfigureAwait(true) ?? string.Empty));
        }
        catch (Exception)
        {
            read = false;
        }
        if (ClipboardClear.Should(read, current, expected))
        {
            try
            {
                await _clipboard.ClearAsync().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                Failure = $"The clipboard couldn't be cleared: {e.Message}";
            }
        }
        Copied = null;
    }

    private void OnContext(Action action)
    {
        if (_context is null)
            action();
        else
            _context.Post(_ => action(), null);
    }

    public void Dispose()
    {
        _disposed = true;
        _timer?.Dispose();
        _timer = null;
    }
}
