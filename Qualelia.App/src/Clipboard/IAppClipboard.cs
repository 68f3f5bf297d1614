/*
 * The system clipboard as the app uses it: put text on, read text back, empty it. The window's
 * Avalonia clipboard plays it in the app (AvaloniaAppClipboard); tests hand in their own.
 */
namespace Qualelia.App.Clipboard;

/// <summary>The clipboard the app copies to and pastes from.</summary>
internal interface IAppClipboard
{
    /// <summary>Puts <paramref name="text"/> on the clipboard.</summary>
    Task SetTextAsync(string text);

    /// <summary>What the clipboard holds as text, or null when it holds none.</summary>
    Task<string?> GetTextAsync();

    /// <summary>Empties the clipboard.</summary>
    Task ClearAsync();
}
