using Qualelia.Core.Processes;
using Qualelia.Infrastructure;

using System.Security.Cryptography;

namespace Qualelia.Core.Updates;

/// <summary>
/// Stages the AppImage from the feed beside the file the running session was launched from and renames it over that file. The running
/// process keeps the inode it was started from, so exchanging the file a path names leaves it unharmed. A detached finisher then waits
/// for the session to exit and starts the new file in its place.
/// </summary>
internal sealed class LinuxAppImageUpdate : IPlatformUpdate
{
  /// <summary>The shell that runs the finisher script.</summary>
  internal const string Shell = "/bin/sh";

  /// <summary>
  /// Waits for the process whose id is passed as the first argument to exit, then starts the AppImage named by the second argument.
  /// </summary>
  internal const string FinishScript =
    """
    while kill -0 "$1" 2>/dev/null; do sleep 0.2; done
    exec "$2"
    """;

  /// <summary>How the detached finisher is started; see <see cref="DetachedLauncher"/>.</summary>
  private readonly IUpdateLauncher _launcher;

  public LinuxAppImageUpdate(IUpdateLauncher launcher)
  {
    _launcher = launcher;
  }

  public UpdateInstall Prepare(string package, SemanticVersion version, UpdateTarget target, string staging)
  {
    if (OperatingSystem.IsWindows())
    {
      return UpdateInstall.Refused(UpdateRefusal.CannotReplace);
    }

    if (!IsAppImage(package))
    {
      return UpdateInstall.Refused(UpdateRefusal.SignatureInvalid);
    }

    string installed = target.InstalledPath;
    string directory = Path.GetDirectoryName(installed)!;
    string staged = Path.Combine(directory, $".{Path.GetFileName(installed)}.{Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(6))}.update");

    try
    {
      UnixFileMode mode = File.GetUnixFileMode(installed) | UnixFileMode.UserRead | UnixFileMode.UserExecute;

      File.Copy(package, staged);
      File.SetUnixFileMode(staged, mode);

      File.Move(staged, installed, overwrite: true);
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
      // A half-copied staging file is not left behind.
      try { File.Delete(staged); } catch (Exception cleanupError) when (cleanupError is IOException or UnauthorizedAccessException) { }

      return UpdateInstall.Refused(UpdateRefusal.CannotReplace);
    }

    return UpdateInstall.Ready(processId => _launcher.Start(Shell, [
      "-c", FinishScript, "qualelia-update",
      processId.ToString(System.Globalization.CultureInfo.InvariantCulture), installed,
    ]));
  }

  /// <summary>Whether <paramref name="path"/> names an AppImage: the ELF magic, then the AppImage type 2 marker at offset 8.</summary>
  internal static bool IsAppImage(string path)
  {
    Span<byte> header = stackalloc byte[11];

    try
    {
      using FileStream stream = File.OpenRead(path);

      if (stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false) < header.Length)
      {
        return false;
      }
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
      return false;
    }

    return header[..4].SequenceEqual("\u007fELF"u8) && header[8..11].SequenceEqual("AI\x02"u8);
  }
}
