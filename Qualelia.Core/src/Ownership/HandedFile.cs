/*
 * Turns launch arguments or a request frame into a path or link text to open, and checks the files
 * it is given. A launch path is kept only if, once rooted against the working directory, it is
 * fully qualified and free of control characters. Request and FromRequest are the two ends of one
 * frame: UTF-8 text plus a line feed, at most MaximumRequestBytes, with a bare line feed standing
 * for nothing. The receiver decodes strictly and repeats the sender's check.
 */
using System.Text;

namespace Qualelia.Core.Ownership;

/// <summary>Reads the file the shell hands the application to open.</summary>
/// <remarks>
/// The first non-switch launch argument names the file. It is resolved against the
/// working directory and accepted only when the result is a fully qualified path
/// without control characters. The same path can travel to a running instance as a
/// single line-feed-terminated request frame.
/// </remarks>
public static class HandedFile
{
    /// <summary>The size the whole request fits in; a longer path is sent as a bare line feed.</summary>
    public const int MaximumRequestBytes = 8 * 1024;

    /// <summary>Whether the text is something a request may carry: a well-formed path or a link.</summary>
    private static bool IsRequestable(string text) =>
        IsWellFormed(text) || HandedLink.TryParse(text, out _);

    /// <summary>The file the launch arguments name, rooted against the working directory.</summary>
    public static string? FromArguments(IReadOnlyList<string> args, string workingDirectory)
    {
        ArgumentNullException.ThrowIfNull(args);
        ArgumentException.ThrowIfNullOrEmpty(workingDirectory);

        // The first non-switch is the document. A switch is never one.
        string? raw = args.FirstOrDefault(arg => !arg.StartsWith('-'));
        // Empty text or an embedded NUL is refused before Path.GetFullPath sees it, and text that
        // HandedLink claims as a scheme is not treated as a relative file name.
        if (raw is null || raw.Length <= 0
            || raw.Contains('\0', StringComparison.Ordinal)
            || HandedLink.IsScheme(raw))
        {
            return null;
        }

        // A relative argument is resolved against the working directory.
        string rooted = Path.GetFullPath(raw, workingDirectory);

        // For example, "notes.vault" with working directory "/srv" becomes "/srv/notes.vault"; a
        // result that holds any control character is still refused.
        return IsWellFormed(rooted) ? rooted : null;
    }

    /// <summary>
    /// Whether the path can be carried: fully qualified, and free of control
    /// characters.
    /// </summary>
    public static bool IsWellFormed(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        return Path.IsPathFullyQualified(path) && !path.Any(char.IsControl);
    }

    /// <summary>
    /// Whether the path is local: on Windows it must be drive-rooted; elsewhere every
    /// path is.
    /// </summary>
    public static bool IsLocal(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        return !OperatingSystem.IsWindows() || IsDriveRooted(path);
    }

    /// <summary>Whether the path is <c>C:\</c> rooted in either slash spelling, <c>\\?\C:\</c> admitted.</summary>
    internal static bool IsDriveRooted(string path)
    {
        // Slashes are folded to backslashes first, so "c:/data" and "c:\data" are judged alike; a
        // UNC path such as \\server\share fails the pattern.
        string slashed = path.Replace('/', '\\');
        if (slashed.StartsWith(@"\\?\", StringComparison.Ordinal))
        {
            // Only the four-character prefix is removed, so "\\?\D:\x" is judged as "D:\x".
            slashed = slashed[4..];
        }

        return slashed is [char letter, ':', '\\', ..] && char.IsAsciiLetter(letter);
    }

    /// <summary>
    /// Whether the path names an existing, non-empty file.
    /// </summary>
    public static bool IsWholeFile(string path) =>
        LengthOf(path) is > 0;

    /// <summary>The file's size, or null when it does not exist or cannot be examined.</summary>
    public static long? LengthOf(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // For a path that is not a link the resolution yields null and the path itself is
        // examined; a directory counts as missing because FileInfo.Exists is false for it.
        try
        {
            // A link is resolved to its final target.
            var info = new FileInfo(
                File.ResolveLinkTarget(path, returnFinalTarget: true)?.FullName ?? path);
            return info.Exists ? info.Length : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// The vault a launch names as text: a link's text when the arguments carry one,
    /// else the file named by <see cref="FromArguments"/>.
    /// </summary>
    public static string? HandedBy(IReadOnlyList<string> args, string workingDirectory) =>
        HandedLink.FromArguments(args)?.Text() ?? FromArguments(args, workingDirectory);

    /// <summary>
    /// The request bytes: the path and one line feed.
    /// </summary>
    /// <remarks>
    /// A bare line feed when there is nothing to send - no path, one that is not
    /// requestable, or one too long to fit one frame.
    /// </remarks>
    internal static byte[] Request(string? path)
    {
        byte[] bytes = path is not null && IsRequestable(path)
            ? Encoding.UTF8.GetBytes(path + "\n")
            : [];
        // The limit includes the line feed: an 8191-byte path plus its line feed is 8192 bytes and
        // is sent as is, while one byte more sends only "\n".
        return bytes.Length is > 0 and <= MaximumRequestBytes ? bytes : [(byte)'\n'];
    }

    /// <summary>The path a request frame names, or null when it is not requestable.</summary>
    internal static string? FromRequest(ReadOnlySpan<byte> request)
    {
        if (request.IsEmpty)
        {
            return null;
        }

        try
        {
            string text = Strict.GetString(request);
            return IsRequestable(text) ? text : null;
        }
        catch (ArgumentException)
        {
            // Strict decoding throws DecoderFallbackException on invalid UTF-8, which derives from
            // ArgumentException, so such a frame yields null.
            return null;
        }
    }

    /// <summary>
    /// Strict UTF-8: bytes that are not valid UTF-8 name no path.
    /// </summary>
    private static readonly UTF8Encoding Strict = new(false, throwOnInvalidBytes: true);
}
