/*
 * Asks git whether a path is tracked or ignored, and appends an anchored /name line to a folder's
 * .gitignore when git does not already ignore the file. Both paths find the work tree first and
 * then run git through the given IProcessRunner via Ask, which turns git's exit code into true,
 * false or null. The .gitignore is read with a size cap, extended in the line-ending style it
 * already uses, and rewritten through AtomicFile with the mode it had.
 */
using System.Text;
using Qualelia.Core.Processes;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Projects;

/// What git says about one path: <c>null</c> while git can't be asked.
public sealed record GitFileState(string? Repository, bool? Tracked, bool? Ignored);

/// Git's answer about a file, and a line in .gitignore that ignores it when git does not already.
public static class GitIgnore
{
    public const string FileName = ".gitignore";

    /// 1 MiB: a larger .gitignore is not read and the change fails.
    public const int MaximumBytes = 1 << 20;

    private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(10);

    public static GitFileState Inspect(string path, IProcessRunner git)
    {
        ArgumentException.ThrowIfNullOrEmpty(path, nameof(path));
        ArgumentNullException.ThrowIfNull(git, nameof(git));
        var worktree = GitRepository.Find(path);
        // Outside any work tree the answer is definite rather than unknown: no repository, not
        // tracked, not ignored.
        if (worktree is null) return new GitFileState(null, false, false);
        // ls-files --error-unmatch exits 0 only for a tracked path, and check-ignore -q exits 0
        // for an ignored path and 1 for one that is not.
        return new GitFileState(worktree, Ask(git, path, "ls-files", "--error-unmatch"), Ask(git, path, "check-ignore", "-q"));
    }

    /// Adds <c>/name</c> to the folder's .gitignore unless git already ignores the file; when git
    /// can't be asked, the lines already in the file are checked instead.
    public static GitIgnoreOutcome EnsureIgnored(string folder, string name, IProcessRunner git, out string error)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder, nameof(folder));
        ArgumentException.ThrowIfNullOrEmpty(name, nameof(name));
        ArgumentNullException.ThrowIfNull(git, nameof(git));
        error = string.Empty;
        var file = Path.Combine(folder, name);
        // With no work tree, git is never run and no .gitignore is touched.
        if (GitRepository.Find(file) is null) return GitIgnoreOutcome.NotInWorkTree;
        var ignored = Ask(git, file, "check-ignore", "-q");
        if (ignored == true) return GitIgnoreOutcome.AlreadyIgnored;
        var target = Path.Combine(folder, FileName);
        byte[] existing;
        // A missing .gitignore counts as empty, and one over MaximumBytes throws from ReadBounded
        // and ends as Failed with that message.
        try { existing = File.Exists(target) ? ReadBounded(target) : []; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { error = ex.Message; return GitIgnoreOutcome.Failed; }
        var text = Encoding.UTF8.GetString(existing);
        var line = "/" + name;
        // The file's text is trusted only when git gave no answer. A bare name or /name line
        // counts once trailing CR, spaces and tabs are trimmed. When git answered false, the line
        // is appended even if the text already holds it.
        if (ignored is null && text.Split('\n').Select(each => each.TrimEnd('\r', ' ', '\t')).Any(each => each == name || each == line))
            return GitIgnoreOutcome.AlreadyIgnored;
        // The new line uses CRLF if the file contains any CRLF, else LF. A separator is added only
        // when the file is non-empty and lacks a final newline, so bin CRLF obj with .env becomes
        // bin CRLF obj CRLF /.env CRLF.
        var newline = text.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        var separator = text.Length == 0 || text.EndsWith('\n') ? string.Empty : newline;
        var result = Encoding.UTF8.GetBytes(text + separator + line + newline);
        try
        {
            // A new .gitignore gets rw-r--r--.
            var mode = UnixFileMode.OtherRead | UnixFileMode.GroupRead | UnixFileMode.UserWrite | UnixFileMode.UserRead;
            // Rewriting it keeps the mode the file already had.
            if (!OperatingSystem.IsWindows() && File.Exists(target)) mode = File.GetUnixFileMode(target);
            AtomicFile.Write(target, result, mode);
            return GitIgnoreOutcome.Added;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            error = ex.Message;
            return GitIgnoreOutcome.Failed;
        }
    }

    /// git runs in the file's folder with core.fsmonitor off, so nothing in the work tree is run
    /// for this; the file name comes after <c>--</c>, so it is never read as an option.
    private static bool? Ask(IProcessRunner git, string path, string command, string flag)
    {
        var result = git.Run("git", ["-c", "core.fsmonitor=false", "-C", Path.GetDirectoryName(path)!, command, flag, "--", Path.GetFileName(path)], null, new UTF8Encoding(false), _timeout);
        if (!result.ToolFound) return null;
        // A missing git, or any other exit code such as git's own fatal error, reads as unknown.
        return result.ExitCode switch { 0 => true, 1 => false, _ => null };
    }

    private static byte[] ReadBounded(string file)
    {
        // The size is checked before reading, so an oversized file is never loaded, and the
        // message states the limit as 1024 KiB.
        if (new FileInfo(file).Length > MaximumBytes) throw new IOException($"{file} is larger than {MaximumBytes >> 10} KiB");
        return File.ReadAllBytes(file);
    }
}
