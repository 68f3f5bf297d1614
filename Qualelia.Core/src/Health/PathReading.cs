/*
 * Works out which qualelia executable a terminal would run by its bare name and turns that into
 * the single finding for the PATH area. Read finds the first match through FirstOnPath and then
 * takes one of four paths. If nothing is found, it gives a Fix, and NotFound picks the repair from
 * the host's platform and install layout. If the match is the running build, it gives Ok with this
 * build's version. If the match is another copy and a runner is given, that copy is asked for its
 * version, and a failed start becomes a Fix. Every finding is built through Said, so all carry the
 * same area and subject.
 */
using Qualelia.Core.Clients;
using Qualelia.Core.Linking;
using Qualelia.Core.Processes;

namespace Qualelia.Core.Health;

/// <summary>
/// Which qualelia a terminal finds by its bare name, and whether it is this
/// one — the reading behind one <see cref="HealthArea.OnPath" /> finding.
/// </summary>
/// <param name="Found">The file the terminal resolves the name to, or <see langword="null"/> when it finds none.</param>
/// <param name="ThisCopy">
/// Whether <paramref name="Found"/> is the running build.
/// </param>
/// <param name="Version">
/// This build's version when <paramref name="Found"/> is this build; the first
/// line of <c>qualelia --version</c> when another build was asked;
/// <see langword="null"/> when nothing was found, nothing was asked, or the
/// asking failed — <paramref name="Finding"/> then says why.
/// </param>
/// <param name="Finding">
/// What to say about it — <c>Ok</c> when a terminal finds a qualelia that runs,
/// otherwise what to fix and how.
/// </param>
public sealed record PathReading(
	string? Found,
	bool ThisCopy,
	string? Version,
	HealthFinding? Finding)
{
	/// <summary>
	/// The PATH area's one subject — the word the report's columns hold.
	/// </summary>
	private const string Subject = "PATH";

	/// <summary>
	/// Searches <paramref name="scope"/>'s PATH the way a terminal does: every
	/// fully qualified directory on it, in order, until one holds a file named
	/// <c>qualelia</c>. A relative entry is skipped, because it resolves against
	/// wherever a terminal happens to be. When the file found is not this build
	/// and a <paramref name="runner"/> is given, it is asked for its version.
	/// </summary>
	/// <param name="scope">Where PATH points and where this build lives.</param>
	/// <param name="runner">
	/// Who asks the file it found; <see langword="null"/> to ask nothing.
	/// </param>
	/// <returns>The reading.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="scope"/> is <see langword="null"/>.</exception>
	public static PathReading Read(HealthScope scope, IProcessRunner? runner = null)
	{
		ArgumentNullException.ThrowIfNull(scope);

		// Only the first match matters, because a terminal stops at the first directory holding
		// the name, so any later copy on PATH is shadowed.
		var found = FirstOnPath(scope.Machine.PathVariable);
		if (found is null)
			return new PathReading(
				null,
				false,
				null,
				Said(HealthStatus.Fix, "a terminal finds no qualelia on PATH", null, NotFound(scope)));
		// The running build is never started; its version comes straight from CoreInfo.
		if (scope.IsThisCopy(found))
			return new PathReading(found, true, CoreInfo.Version, Said(HealthStatus.Ok, "a terminal runs this qualelia", found, null));
		// With no runner, another copy still reads as Ok, just with no version, so callers that
		// must not start processes still get a finding.
		if (runner is null)
			return new PathReading(found, false, null, Said(HealthStatus.Ok, "a terminal runs another qualelia", found, null));

		var result = HealthCheck.Start(runner, found, ["--version"]);
		// A copy that starts but prints nothing still counts as answering: FirstLine's null
		// becomes an empty string, keeping null for "not asked or asking failed".
		if (result.Succeeded)
			return new PathReading(
				found,
				false,
				HealthCheck.FirstLine(result.StandardOutput) ?? string.Empty,
				Said(HealthStatus.Ok, "a terminal runs another qualelia", found, null));
		// A copy that cannot be started is a Fix even though PATH resolves, because that is the
		// copy a terminal would run.
		return new PathReading(
			found,
			false,
			null,
			Said(HealthStatus.Fix, HealthCheck.Failed("a terminal runs another qualelia, which could not be started", result), found, "a terminal runs that one: update or remove it"));
	}

	/// <summary>
	/// The first fully qualified directory on <paramref name="pathVariable"/>
	/// holding a file named <see cref="McpServerLocator.ExecutableName" />.
	/// A relative entry is skipped — see <see cref="Read" />.
	/// </summary>
	/// <param name="pathVariable">The machine's PATH; may be empty or <see langword="null"/>.</param>
	/// <returns>The full name of the file a terminal would run; <see langword="null"/> when PATH finds none.</returns>
	private static string? FirstOnPath(string? pathVariable)
	{
		// Splits on the platform's separator; RemoveEmptyEntries drops doubled separators, so
		// "/usr/bin::/opt/kp" gives two entries, and a null or empty PATH gives none and the
		// method returns null.
		var entries = (pathVariable ?? string.Empty).Split(
			Path.PathSeparator,
			StringSplitOptions.RemoveEmptyEntries);

		foreach (var entry in entries)
		{
			// A relative entry resolves against the process's working directory,
			// which no terminal's PATH meant.
			if (!Path.IsPathFullyQualified(entry))
				continue;

			// Only the exact McpServerLocator.ExecutableName is probed in each directory; no other
			// spelling is tried.
			var file = Path.Combine(entry, McpServerLocator.ExecutableName);
			// GetFullPath returns the match normalised, so "/opt/./kp" yields "/opt/kp/" plus the
			// executable name.
			if (File.Exists(file))
				return Path.GetFullPath(file);
		}

		return null;
	}

	/// <summary>
	/// What to do when no qualelia is on PATH, worded for the host's kind: on
	/// Linux, when the home link <c>~/.local/bin/qualelia</c> is there, add that
	/// folder to PATH; for an AppImage, or a macOS copy running from an app
	/// bundle, press Link in the app's Settings; for a per-user Windows install,
	/// open a new terminal; otherwise put qualelia's folder on PATH.
	/// </summary>
	/// <param name="scope">Where PATH points and where this build lives.</param>
	/// <returns>The fix.</returns>
	private static string NotFound(HealthScope scope)
	{
		var platform = scope.Machine.Platform;
		// The process path may be null; the macOS and Windows branches below both cope with that.
		var located = scope.ProcessPath;

		// The Linux home-link check comes first, so a Linux host that has the link gets
		// shell-startup advice even when it runs as an AppImage.
		if (platform == McpClientPlatform.Linux)
		{
			var home = scope.Machine.Home;
			if (home is not null &&
					File.Exists(LinuxCliLink.LinkPathFor(home)))
				return "add ~/.local/bin to PATH in your shell's startup file";
		}

		if (scope.AppImage is not null)
			return "in the qualelia app, open Settings and press Link";

		if (platform == McpClientPlatform.MacOS)
		{
			// GetDirectoryName gives null for a null path, so the IsNullOrEmpty test also covers a
			// missing process path.
			var folder = Path.GetDirectoryName(located);
			if (!string.IsNullOrEmpty(folder)
					&& CliLinks.BundledProgram(folder) is not null)
				return "in the qualelia app, open Settings and press Link";
		}

		if (platform == McpClientPlatform.Windows &&
				located is not null)
		{
			var localAppData = scope.Machine.LocalAppData;
			if (localAppData is not null &&
					IsUnder(located, Path.Combine(localAppData, "Programs", "qualelia")))
				return
					"open a new terminal; the installer's PATH change reaches only terminals opened after it";
		}

		return "put the folder holding qualelia on PATH";
	}

	/// <summary>
	/// Whether <paramref name="path"/> lies inside <paramref name="folder"/>,
	/// compared case-insensitively.
	/// </summary>
	/// <param name="path">A file's path.</param>
	/// <param name="folder">A folder's path.</param>
	/// <returns>Whether <paramref name="path"/> is under <paramref name="folder"/>.</returns>
	private static bool IsUnder(string path, string folder)
	{
		var file = Path.GetFullPath(path);
		// The appended separator stops a sibling such as "Programs\qualelia2" from matching the
		// folder "Programs\qualelia". Normalise strips any trailing separator first, so it is
		// never doubled.
		var under = Normalise(folder) + Path.DirectorySeparatorChar;

		// Ordinal and case-insensitive, so a differently cased drive or folder name still matches.
		return file.StartsWith(under, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// A folder's comparison key: absolute and with a trailing separator
	/// stripped.
	/// </summary>
	/// <param name="path">A path.</param>
	/// <returns>Its key.</returns>
	private static string Normalise(string path) =>
			Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));

	/// <summary>
	/// One reading's finding — the fields every finding of the area carries,
	/// set for it.
	/// </summary>
	/// <param name="status">How it reads.</param>
	/// <param name="says">What it says about PATH.</param>
	/// <param name="where">The qualelia it reads, when it reads one.</param>
	/// <param name="fix">What to do about one that reads wrong.</param>
	/// <returns>The finding.</returns>
	private static HealthFinding Said(
		HealthStatus status,
		string says,
		string? where,
		string? fix) => new(
			HealthArea.OnPath,
			Subject,
			status,
			says)
		{
			Where = where,
			Fix = fix
		};
}
