/*
 * Turns one run into a text file that a terminal-launching client can pick up, and can later take
 * that file back. TryWrite checks the request and encodes it into escaped lines with Text and
 * Line. It then prepares an owner-only folder and sweeps out expired or foreign files. Finally it
 * writes the bytes to a uniquely named partial file and renames that file into place. Sweep and
 * record naming share one clock: a record's name begins with its write moment, and that prefix
 * alone decides when Sweep deletes it. Withdraw deletes only paths that sit directly in Folder and
 * end in the record extension.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Globalization;
using Qualelia.Core.Approval;

namespace Qualelia.Core.Launch;

/// <summary>One run, owned by whoever is running this user's session.</summary>
/// <param name="Pass">The launch pass: forty-three base64url characters standing for one run.</param>
/// <param name="Home">The path <c>qualelia</c> calls <em>qualelia</em> by.</param>
/// <param name="Vault">The vault it is reading.</param>
/// <param name="Approver">The path it asks approvals for.</param>
/// <param name="TemporaryDirectory">The folder a password moves through.</param>
/// <param name="Project">The project it runs under, by name.</param>
/// <param name="Profile">The profile under it.</param>
/// <param name="Directory">The folder it runs in.</param>
/// <param name="Command">The command it runs, or <see langword="null" /> to open a shell in
///     <paramref name="Directory" />.</param>
/// <remarks>
///     <para>
///         None of these is a secret: the pass is one run's and expires,
///         and the paths and names are the user's own.
///     </para>
///     <para>
///         A field holds the path, the name or the argument as <c>qualelia</c> was launched with
///         them, verbatim: a POSIX path is bytes, and neither .NET nor the UI is trusted with
///         their spelling.
///     </para>
/// </remarks>
public sealed record TerminalRequest(
    string Pass,
    string Home,
    string Vault,
    string Approver,
    string TemporaryDirectory,
    string Project,
    string Profile,
    string Directory,
    string? Command);

/// <summary>The file the macOS client and the user's own <c>qualelia</c> trade in, one per run.</summary>
/// <remarks>
///     <para>
///         Each run is one file, written under a temporary name and renamed into place, so a
///         reader never sees half a run.
///     </para>
///     <para>
///         The folder is the owner's alone, and records whose pass has expired, or that are not
///         records at all, are swept before each write, so the folder does not grow.
///     </para>
/// </remarks>
public sealed partial class TerminalRequests
{
    /// <summary>What this folder is called, inside the system's own one.</summary>
    public const string FolderName = "qualelia-launch";

    /// <summary>
    /// Always the first line of every record that Text builds, ahead of the pass and the escaped
    /// fields.
    /// </summary>
    private const string _format = "qualelia-launch 2";
    /// <summary>
    /// Only names with this ending count as finished records, and Withdraw refuses any path that
    /// lacks it.
    /// </summary>
    private const string _extension = ".request";
    /// <summary>
    /// A record carries this ending while its bytes are being written, and loses it at the rename
    /// into _extension.
    /// </summary>
    private const string _partialExtension = ".partial";

    /// <summary>The digits a moment's ticks are written with, zero-padded, so that record names
    /// begin with the moment they were written.</summary>
    private const int _ticksDigits = 19;

    /// <summary><c>_CS_DARWIN_USER_TEMP_DIR</c>: where this user's per-user files go.</summary>
    private const int _darwinUserTempDir = 65537;

    /// <summary>
    /// Read, write and search for the owner only, which is 0700, applied both when the folder is
    /// created and afterwards.
    /// </summary>
    private const UnixFileMode _ownerOnlyFolder = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;
    /// <summary>
    /// Owner read and write only, which is 0600, set as the record is created so it never exists
    /// with wider access.
    /// </summary>
    private const UnixFileMode _ownerOnlyFile = UnixFileMode.UserRead | UnixFileMode.UserWrite;

    /// <summary>Writes UTF-8 without a byte order mark, and refuses what is not valid Unicode.</summary>
    private static readonly System.Text.UTF8Encoding _utf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>
    /// Gives the moment that names a record and the cutoff Sweep measures against, so the two
    /// always agree.
    /// </summary>
    private readonly TimeProvider _clock;

    /// <param name="folder">The folder to keep records in.</param>
    /// <param name="clock">Whose time the records are named by.</param>
    public TerminalRequests(string folder, TimeProvider? clock = null)
    {
        // A null or empty folder throws here, before anything is stored.
        ArgumentException.ThrowIfNullOrEmpty(folder);

        // Stored exactly as given; Withdraw compares directory names against it ordinally.
        Folder = folder;
        _clock = clock ?? TimeProvider.System;
    }

    /// <summary>The folder records are kept in, with no trailing separator.</summary>
    public string Folder { get; }

    /// <summary>The folder <em>this user's</em> <c>qualelia</c> asks the client to open a Terminal from.</summary>
    /// <remarks>
    ///     Under the temporary directory the system names for this user, which only they can
    ///     reach.
    /// </remarks>
    /// <returns>The records for this user; <see langword="null" /> when the system will not say
    /// where its temporary directory is.</returns>
    [System.Runtime.Versioning.SupportedOSPlatform("macos")]
    public static TerminalRequests? ForThisUser()
    {
        // When the temporary directory cannot be found, the null passes straight through and no
        // holder is made.
        var temporary = DarwinUserTempDir();
        return temporary is null
            ? null
            : new TerminalRequests(Path.Combine(temporary, FolderName));
    }

    /// <summary>Puts <paramref name="request" /> where the client will find it.</summary>
    /// <param name="request">The run.</param>
    /// <param name="path">The file the client should be handed; <see langword="null" /> when it
    /// could not be written.</param>
    /// <param name="refusal">The sentence to give the user when the file could not be written.</param>
    /// <returns><see langword="true" /> when the file was kept.</returns>
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public bool TryWrite(
        TerminalRequest request,
        [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out string? path,
        out string refusal)
    {
        ArgumentNullException.ThrowIfNull(request);

        // The pass is written into the record unescaped, so it must already be well formed here.
        if (!LaunchPasses.IsWellFormed(request.Pass))
        {
            throw new ArgumentException(
                "a launch pass is 43 base64url characters", nameof(request));
        }

        // Every return that follows leaves path null except the successful rename at the end.
        path = null;

        // An empty field is never a path, a name or a command, so a request holding one is
        // refused; a missing command is not empty, it opens a shell.
        if (string.IsNullOrEmpty(request.Home)
            || string.IsNullOrEmpty(request.Vault)
            || string.IsNullOrEmpty(request.Approver)
            || string.IsNullOrEmpty(request.TemporaryDirectory)
            || string.IsNullOrEmpty(request.Project)
            || string.IsNullOrEmpty(request.Profile)
            || string.IsNullOrEmpty(request.Directory)
            || request.Command is { Length: 0 })
        {
            throw new ArgumentException("a request's fields are never empty", nameof(request));
        }

        // U+0000 is no part of a POSIX path or argument, so a field holding one is refused.
        if (new[] { request.Home, request.Vault, request.Approver, request.TemporaryDirectory,
                request.Project, request.Profile, request.Directory, request.Command ?? string.Empty }
            .Any(field => field.Contains('\0', StringComparison.Ordinal)))
        {
            throw new ArgumentException("no path, argument or variable holds U+0000", nameof(request));
        }

        // Encoding runs before the try, so a lone surrogate in any field throws to the caller
        // instead of becoming a refusal.
        var bytes = _utf8.GetBytes(Text(request));

        // Non-null only while a partial file may exist on disk, which tells the finally block
        // whether to delete it.
        string? partial = null;

        try
        {
            // On success refusal comes back as an empty string. IO or access errors thrown inside
            // become a refusal through the catch below.
            if (!TryPrepareFolder(out refusal))
            {
                return false;
            }

            // Records whose pass has expired, and anything that is not a record, go first.
            Sweep();

            // UtcTicks zero-padded to 19 digits, so 638000000000000000 becomes
            // "0638000000000000000". Names therefore sort by time, and Sweep can parse the prefix.
            var moment = _clock.GetUtcNow().UtcTicks.ToString("D" + _ticksDigits, CultureInfo.InvariantCulture);
            // Eight random bytes add 16 hex digits, so two writes in the same tick get different
            // names. A collision would make CreateNew throw, and the catch turns that into a
            // refusal.
            var name = moment + "-" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8));
            // The partial file shares the final name's stem, so it is also swept by its time
            // prefix if it is ever left behind.
            partial = Path.Combine(Folder, name + _partialExtension);

            // CreateNew fails rather than overwrite, and UnixCreateMode gives the file its 0600
            // mode at creation.
            using (var file = new FileStream(partial, new FileStreamOptions
            {
                Mode = FileMode.CreateNew,
                Access = FileAccess.Write,
                Share = FileShare.None,
                UnixCreateMode = _ownerOnlyFile,
            }))
            {
                file.Write(bytes);
            }

            // The finished name differs from the partial only in its extension, so the rename
            // stays inside one folder.
            var record = Path.Combine(Folder, name + _extension);
            // Without the overwrite flag, Move throws if a record with this name already exists.
            File.Move(partial, record);
            // The partial path is cleared once the rename has moved it, so the finally block has
            // nothing to delete.
            partial = null;
            path = record;

            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The exception's message is passed on to the user after a fixed prefix.
            refusal = "the run could not be handed to Terminal: " + exception.Message;
            return false;
        }
        finally
        {
            // Reached on any failure after the partial name was chosen, including a failed write
            // or rename.
            if (partial is not null)
            {
                Delete(partial);
            }
        }
    }

    /// <summary>Takes back a record the user did not end up needing.</summary>
    /// <param name="path">The file <see cref="TryWrite" /> handed out.</param>
    public void Withdraw(string path)
    {
        // The path is not resolved or normalised, so a path spelled differently from the one
        // TryWrite returned is refused.
        ArgumentNullException.ThrowIfNull(path);

        // Only a record this holder's own directory holds is a record of its own, so nothing that
        // was not handed out could be made to say it was.
        if (!string.Equals(Path.GetDirectoryName(path), Folder, StringComparison.Ordinal)
            || !path.EndsWith(_extension, StringComparison.Ordinal))
        {
            throw new ArgumentException(path + " is not a request in " + Folder, nameof(path));
        }

        // A missing file is not an error, and a file that cannot be deleted stays until a later
        // sweep deletes it.
        Delete(path);
    }

    /// <remarks>
    ///     <para>
    ///         Every field is one escaped line, so no field can be mistaken for the line after it,
    ///         and escaping each byte that is not printable ASCII leaves exactly one spelling per
    ///         byte: which is what lets a path be a folder name and not a rendering of one.
    ///     </para>
    ///     <para>
    ///         <c>open</c> and <c>run</c> are written in full, so a record whose command is an
    ///         empty string is refused rather than read as the other kind.
    ///     </para>
    /// </remarks>
    private static string Text(TerminalRequest request)
    {
        // Eleven lines in a fixed order: format, pass, seven escaped fields, the open or run kind,
        // then the command, which is empty for open.
        var lines = new[]
        {
            _format,
            request.Pass,
            Line(request.Home),
            Line(request.Vault),
            Line(request.Approver),
            Line(request.TemporaryDirectory),
            Line(request.Project),
            Line(request.Profile),
            Line(request.Directory),
            request.Command is null ? "open" : "run",
            Line(request.Command ?? string.Empty),
        };

        // Every line ends in '\n', the last included, so the file holds exactly eleven newline
        // characters.
        return string.Join('\n', lines) + '\n';
    }

    private static string Line(string field)
    {
        // The starting capacity is only a hint; each escaped byte adds five characters.
        var builder = new System.Text.StringBuilder(field.Length);

        // The escape works on UTF-8 bytes rather than chars, so é, the bytes C3 A9, becomes
        // "\0303\0251".
        foreach (var @byte in _utf8.GetBytes(field))
        {
            // Printable ASCII is the file's own text and stays as it is: the escape is for the
            // bytes of a path that are not text. A backslash is escaped too, so that <c>\</c> has
            // exactly one spelling.
            if (@byte is >= 0x20 and < 0x7f and not (byte)'\\')
            {
                // Bytes 0x20 to 0x7E map to the same char, so the cast keeps them unchanged.
                builder.Append((char)@byte);
                continue;
            }

            // A backslash, a zero and the byte's three octal digits.
            builder.Append(@"\0").Append(Convert.ToString(@byte, 8).PadLeft(3, '0'));
        }

        return builder.ToString();
    }

    /// <returns><see langword="false" /> with <paramref name="refusal" /> set, when the folder is
    /// something qualelia is not willing to write a pass in.</returns>
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    private bool TryPrepareFolder(out string refusal)
    {
        // Set before the checks so that every return leaves refusal assigned.
        refusal = string.Empty;

        // A link where the folder should be would send records somewhere else, and a plain file
        // in its place is not a folder qualelia made.
        if (IsLink(Folder) || File.Exists(Folder))
        {
            // A link, even one whose target is gone, or a regular file at Folder's path stops the
            // write before any directory is created.
            refusal = "the run could not be handed to Terminal: " + Folder
                + " is not a folder qualelia made. Delete it, then try again";
            return false;
        }

        // Has no effect when the folder exists. The mode applies only to a folder this call
        // creates.
        Directory.CreateDirectory(Folder, _ownerOnlyFolder);

        // A link may have taken its place between the check above and this one.
        if (IsLink(Folder))
        {
            // The same refusal as above, given when a link appears after the first check.
            refusal = "the run could not be handed to Terminal: " + Folder
                + " is not a folder qualelia made. Delete it, then try again";
            return false;
        }

        // A folder that already existed may have looser permissions: make it the owner's alone.
        File.SetUnixFileMode(Folder, _ownerOnlyFolder);

        // Reached only when Folder is a real directory with mode 0700.
        return true;
    }

    private void Sweep()
    {
        // A link in the folder's place would make the sweep delete somewhere else.
        if (IsLink(Folder))
        {
            // Nothing is deleted through a link; the write then goes on as normal.
            return;
        }

        // Any record named before this tick, that is now minus the pass lifetime, holds a pass
        // that has expired.
        var dead = _clock.GetUtcNow().UtcTicks - LaunchPasses.Lifetime.Ticks;

        // The list is taken in full before any deletion, so deleting never changes the enumeration
        // while it runs.
        foreach (var path in Directory.EnumerateFiles(Folder).ToList())
        {
            // Only the name is parsed; the file's contents and its timestamps are never read.
            var file = Path.GetFileName(path);

            // What is not named as a record this format wrote is deleted, as is a record whose
            // pass has expired: neither can be handed to a Terminal.
            if (file.Length < _ticksDigits
                || !long.TryParse(file.AsSpan(0, _ticksDigits), NumberStyles.None,
                    CultureInfo.InvariantCulture, out var ticks)
                || ticks < dead)
            {
                // A name shorter than 19 characters, or one whose first 19 characters are not all
                // digits, is deleted. NumberStyles.None rejects signs and spaces.
                Delete(path);
            }
        }
    }

    /// <summary>
    ///     Whether a path was made to be followed, which <see cref="File.Exists(string)" /> is
    ///     not: a link whose target is gone does not exist.
    /// </summary>
    private static bool IsLink(string path)
    {
        // Null for an ordinary file, a directory or a path that does not exist, and non-null for
        // any symbolic link, even a dangling one.
        return new FileInfo(path).LinkTarget is not null;
    }

    private static void Delete(string path)
    {
        try
        {
            // Deleting a file that does not exist raises no error, so a path that is already gone
            // is simply passed over.
            File.Delete(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // One that will not go is swept next time.
        }
    }
    /// <summary>This user's temporary directory as macOS names it, without a trailing separator; <see langword="null" /> when the system will not say.</summary>
    private static string? DarwinUserTempDir()
    {
        var needed = confstr(_darwinUserTempDir, null, 0);
        if (needed == 0)
            return null;
        var buffer = new byte[(int)needed];
        if (confstr(_darwinUserTempDir, buffer, needed) == 0)
            return null;
        var text = System.Text.Encoding.UTF8.GetString(buffer).TrimEnd('\0');
        return text.Length == 0 ? null : Path.TrimEndingDirectorySeparator(text);
    }

    /// <remarks><c>confstr</c>, where <c>_CS_DARWIN_USER_TEMP_DIR</c> names this user's temporary directory.</remarks>
    [DllImport("libc")]
    private static extern nuint confstr(int name, byte[]? buffer, nuint length);
}
