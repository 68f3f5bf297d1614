/*
 * IAppClipboard over Avalonia's clipboard, found through the window (TopLevel) the app shows.
 * With no window yet, copying does nothing and reading finds nothing.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;

namespace Qualelia.App.Clipboard;

/// <summary>The app's clipboard, through the TopLevel <see cref="Window"/> hands back.</summary>
internal sealed class AvaloniaAppClipboard(Func<TopLevel?> window) : IAppClipboard
{
    private IClipboard? Board => window()?.Clipboard;

    public Task SetTextAsync(string text) => Board is { } board ? board.SetTextAsync(text) : Task.CompletedTask;

    public async Task<string?> GetTextAsync() => Board is { } board ? await board.TryGetTextAsync() : null;

    public Task ClearAsync() => Board is { } board ? board.ClearAsync() : Task.CompletedTask;
}
