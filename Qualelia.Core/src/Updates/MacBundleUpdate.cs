using Qualelia.Core.Processes;
using Qualelia.Infrastructure;

using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core.Updates;

/// <summary>
/// Replaces a .app bundle on macOS. The bundle is not replaced while it runs: the swap is done by a short-lived script that starts once
/// this process has gone. The running copy is never touched while it runs.
/// </summary>
/// <remarks>
/// <para>
/// What is decided before the running process exits is whether the download can be used at all: that it mounts, carries the expected
/// bundle, is signed by the same team and with the same identifier as the running copy, is notarized, and carries the version the feed
/// announced. A download that fails any of those is refused while the running version is still in place.
/// </para>
/// <para>
/// The swap is then done by an independent, detached script: the installed bundle is renamed aside, the new one is renamed into its
/// place, and the old one is put back if that second rename fails. The application is then opened again.
/// </para>
/// </remarks>
internal sealed class MacBundleUpdate : IPlatformUpdate
{
  /// <summary>Mounts the downloaded disk image so the bundle it holds can be inspected while it is still on the volume.</summary>
  internal const string Hdiutil = "/usr/bin/hdiutil";

  /// <summary>Copies the bundle from the image: a plain copy does not carry a bundle's code signature across intact.</summary>
  internal const string Ditto = "/usr/bin/ditto";

  /// <summary>Verifies the staged bundle and reads the signature of the bundle it would replace.</summary>
  internal const string Codesign = "/usr/bin/codesign";

  /// <summary>Asks whether Gatekeeper accepts the staged bundle, which is what notarization shows up as on a copy made by hand.</summary>
  internal const string Spctl = "/usr/sbin/spctl";

  /// <summary>Reads the new bundle's version out of its Info.plist.</summary>
  internal const string Plutil = "/usr/bin/plutil";

  /// <summary>Runs the finisher script.</summary>
  internal const string Shell = "/bin/sh";

  /// <summary>Opens the bundle once the finisher is done.</summary>
  internal const string Opener = "/usr/bin/open";

  /// <summary>
  /// The source spctl reports for a notarized Developer ID application; matched as a substring because the line has carried other text
  /// ahead of it.
  /// </summary>
  internal const string NotarizedSource = "source=Notarized Developer ID";

  private readonly IProcessRunner _process;
  private readonly IUpdateLauncher _launcher;

  /// <summary>
  /// Waits for the running application to go, then renames the installed bundle aside and the staged one into its place. When the
  /// second rename fails the old bundle is put back and the staged one removed; when the first fails only the staged one is removed.
  /// Either way the bundle at the installed path is opened again.
  /// </summary>
  internal const string FinishScript =
    """
    while kill -0 "$1" 2>/dev/null; do sleep 0.2; done
    if mv "$2" "$4"; then
      if mv "$3" "$2"; then rm -rf "$4"; else mv "$4" "$2"; rm -rf "$3"; fi
    else
      rm -rf "$3"
    fi
    exec "$5" "$2"
    """;

  public MacBundleUpdate(IProcessRunner runner, IUpdateLauncher launcher)
  {
    _process = runner;
    _launcher = launcher;
  }

  public UpdateInstall Prepare(string package, SemanticVersion version, UpdateTarget target, string staging)
  {
    string bundle = target.InstalledPath;
    string parent = Path.GetDirectoryName(bundle)!;

    // Only a run that was refused leaves these behind, and only on its own volume, so they are cleared before taking another.
    RemoveLeftovers(parent);

    string mount = staging;

    // Mounted without Finder involvement and never opened: a volume that came from a feed is not watched, and "noautoopen" keeps a
    // second application from starting off what it carries. A package that will not mount is refused here rather than after the
    // running version has been taken away.
    ProcessResult attached = Run(Hdiutil, ["attach", package, "-nobrowse", "-readonly", "-noautoopen", "-mountpoint", mount]);

    if (!attached.Succeeded)
    {
      return UpdateInstall.Refused(UpdateRefusal.SignatureInvalid);
    }

    string staged;

    try
    {
      // The bundle is taken out of the image before anything else uses it, so what is checked below is what would replace the
      // installation rather than whatever the download happens to carry.
      string image = Path.Combine(mount, "qualelia.app");

      if (!Directory.Exists(image))
      {
        return UpdateInstall.Refused(UpdateRefusal.SignatureInvalid);
      }

      // On the bundle's own volume, so the rename that puts it in place is a rename rather than a copy across devices.
      staged = Path.Combine(parent, _updatePrefix + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(6)) + ".app");

      attached = Run(Ditto, [image, staged]);

      if (!attached.Succeeded)
      {
        Delete(staged);

        return UpdateInstall.Refused(UpdateRefusal.CannotReplace);
      }
    }
    finally
    {
      Run(Hdiutil, ["detach", mount, "-force"]);
    }

    // Everything the bundle asserts about itself is checked from the copy that will be installed, before the running one is moved: a
    // staged bundle that is no signed-and-notarized copy of the announced version is discarded while the launcher still starts.
    UpdateRefusal? refused = Check(staged, bundle, version);

    if (refused is { } reason)
    {
      Delete(staged);

      return UpdateInstall.Refused(reason);
    }

    // The old copy is renamed aside and the new one takes its place once this process has exited, the old copy being put back if
    // that fails.
    string previous = Path.Combine(parent, _previousPrefix + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(6)) + ".app");

    return UpdateInstall.Ready(processId => _launcher.Start(Shell, [
      "-c", FinishScript, "qualelia-update",
      processId.ToString(System.Globalization.CultureInfo.InvariantCulture), bundle, staged, previous, Opener,
    ]));
  }

  /// <summary>Whether the downloaded bundle can replace the installed one, as a reason from the update vocabulary, or null when it can.</summary>
  private UpdateRefusal? Check(string staged, string bundle, SemanticVersion version)
  {
    // Every file in the bundle must still match the signature a notarized package carries, which is the same as checking a download
    // by hand.
    if (!Run(Codesign, ["--verify", "--deep", "--strict", staged]).Succeeded)
    {
      return UpdateRefusal.SignatureInvalid;
    }

    (string? team, string? identifier) = Signer(bundle);

    // An unsigned copy running from a build directory has nothing to compare a download with, and replacing it with a signed one would
    // change what this installation trusts.
    if (team == null)
    {
      return UpdateRefusal.UnsignedRunningCopy;
    }

    (string? stagedTeam, string? stagedIdentifier) = Signer(staged);

    if (!string.Equals(stagedTeam, team, StringComparison.Ordinal)
        || !string.Equals(stagedIdentifier, identifier, StringComparison.Ordinal))
    {
      return UpdateRefusal.WrongPublisher;
    }

    // Notarization is what the feed's release process promises and what Gatekeeper reports for the staged copy. Quarantine and a disk
    // image are not needed for the verdict: the assessment is of the path it is given.
    ProcessResult assessment = Run(Spctl, ["--assess", "--type", "execute", "-vv", staged]);

    if (!assessment.Succeeded || !(assessment.StandardError + assessment.StandardOutput).Contains(NotarizedSource, StringComparison.Ordinal))
    {
      return UpdateRefusal.NotNotarized;
    }

    // The version the release asserts must be the one the staged bundle carries, so that a feed entry cannot be pointed at an older or
    // unrelated build of the same team.
    ProcessResult metadata = Run(Plutil, ["-extract", "CFBundleShortVersionString", "raw", "-o", "-",
      Path.Combine(staged, "Contents", "Info.plist")]);

    if (!metadata.Succeeded || !string.Equals(metadata.StandardOutput.Trim(), version.ToString(), StringComparison.Ordinal))
    {
      return UpdateRefusal.NotNewer;
    }

    return null;
  }

  /// <summary>
  /// The signing team and bundle identifier codesign reports for the bundle at <paramref name="path"/>, with an ad-hoc signature (which
  /// has no team) reported as no team at all.
  /// </summary>
  private (string? Team, string? Identifier) Signer(string path)
  {
    ProcessResult described = Run(Codesign, ["-d", "--verbose=2", path]);

    if (!described.Succeeded)
    {
      return (null, null);
    }

    string? team = null;
    string? identifier = null;

    // codesign prints this report in the same stream as its warnings, so where the line lands is not something to rely on; both
    // streams are scanned. A team it reports as "not set" counts as none.
    foreach (string line in (described.StandardError + "\n" + described.StandardOutput).Split('\n'))
    {
      if (line.StartsWith("TeamIdentifier=", StringComparison.Ordinal))
      {
        team = line["TeamIdentifier=".Length..].Trim();
      }
      else if (line.StartsWith("Identifier=", StringComparison.Ordinal))
      {
        identifier = line["Identifier=".Length..].Trim();
      }
    }

    return (team is { Length: > 0 } and not "not set" ? team : null, identifier);
  }

  /// <summary>
  /// Commands finish on their own; the bound is a guard against a command that stops answering keeping the updater hung
  /// indefinitely, and is well above anything the verification needs.
  /// </summary>
  private static readonly TimeSpan _toolTime = TimeSpan.FromMinutes(3);

  /// <summary>Prefixes of the staged and the set-aside bundles, hidden by their leading dot.</summary>
  private const string _updatePrefix = ".qualelia-update-";
  private const string _previousPrefix = ".qualelia-previous-";

  private ProcessResult Run(string tool, params string[] arguments)
    => _process.Run(tool, arguments, standardInput: null, new UTF8Encoding(false), _toolTime);

  private static void RemoveLeftovers(string parent)
  {
    try
    {
      foreach (string directory in Directory.EnumerateDirectories(parent, ".qualelia-*.app"))
      {
        string name = Path.GetFileName(directory);

        if (name.StartsWith(_updatePrefix, StringComparison.Ordinal) || name.StartsWith(_previousPrefix, StringComparison.Ordinal))
        {
          Delete(directory);
        }
      }
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
      // A leftover that cannot be inspected is left alone: replacement itself decides whether the install location works.
    }
  }

  private static void Delete(string directory)
  {
    try
    {
      if (Directory.Exists(directory))
      {
        Directory.Delete(directory, recursive: true);
      }
    }
    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
    {
      // What cannot be removed now is picked up by RemoveLeftovers on the next run.
    }
  }
}
