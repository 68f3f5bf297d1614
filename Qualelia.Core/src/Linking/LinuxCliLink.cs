/*
 * The Linux command link: ~/.local/bin/qualelia, a small script that starts this copy (the
 * AppImage's cli, or the program beside the build). Link writes it where nothing or an older
 * link stands; Replace also moves a foreign file aside first; KeepCurrent re-points a link that
 * names another copy no newer than this one.
 */
using Qualelia.Infrastructure;

namespace Qualelia.Core.Linking;

/// <summary>The home folder's link to this copy's command-line program.</summary>
public sealed class LinuxCliLink(string home, CliTarget target, SemanticVersion version, string? pathVariable) : ICliLink
{
    private const int LargestScript = 4096;

    /// <summary>Where the link lives for a home folder.</summary>
    public static string LinkPathFor(string home) => Path.Combine(home, ".local", "bin", "qualelia");

    public string LinkPath { get; } = LinkPathFor(home);

    public string? BackupPath => LinkPath + ".bak";

    public CliLinkStatus Read()
    {
        var file = new FileInfo(LinkPath);
        if (!file.Exists)
            return new(file.LinkTarget is null ? CliLinkState.Absent : CliLinkState.Foreign);
        try
        {
            if (file.Length > LargestScript || !CliLinkScript.TryRead(File.ReadAllText(LinkPath), out var named, out var written))
                return new(CliLinkState.Foreign);
            return new(Same(named.Program, target.Program) ? CliLinkState.ThisCopy : CliLinkState.OtherCopy, named.Program, written);
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            // A dangling link or an unreadable file is not one qualelia wrote.
            return new(CliLinkState.Foreign);
        }
    }

    public CliLinkResult Link() => Change(replace: false);

    public CliLinkResult Replace() => Change(replace: true);

    public bool KeepCurrent()
    {
        var status = Read();
        if (status.State is CliLinkState.ThisCopy)
            return true;
        // A link to a newer copy that is still there is left alone; one to a copy that is gone is not.
        if (status.State is not CliLinkState.OtherCopy
            || status.Version is { } other && other > version && File.Exists(status.Program))
            return false;
        return Change(replace: false).Outcome is CliLinkOutcome.Linked;
    }

    private CliLinkResult Change(bool replace)
    {
        if (target.Program.Contains('\n') || target.Program.Contains('\r'))
            return new(CliLinkOutcome.Refused, CliLinkRefusal.UnsafeProgram);

        var state = Read().State;
        if (state is CliLinkState.ThisCopy)
            return new(CliLinkOutcome.AlreadyLinked);
        if (state is CliLinkState.Foreign && !replace)
            return new(CliLinkOutcome.Refused, CliLinkRefusal.NotQualelia);
        if (state is CliLinkState.Foreign && (File.Exists(BackupPath) || Directory.Exists(BackupPath)))
            return new(CliLinkOutcome.Refused, CliLinkRefusal.BackupExists);

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LinkPath)!);
            if (state is CliLinkState.Foreign)
                File.Move(LinkPath, BackupPath!);
            AtomicFile.Write(LinkPath, System.Text.Encoding.UTF8.GetBytes(CliLinkScript.Text(target, version)),
                UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute
                | UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            return new(CliLinkOutcome.Failed, Reason: caught.Message);
        }

        // Linked, with a word when the link's folder is not where the shell looks.
        var folder = Path.GetDirectoryName(LinkPath)!;
        var onPath = (pathVariable ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).Any(entry => Same(entry, folder));
        return new(CliLinkOutcome.Linked, Reason: onPath ? null : $"{folder} is not on PATH");
    }

    private static bool Same(string left, string right) => string.Equals(
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(left)),
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(right)), StringComparison.Ordinal);
}
