/*
 * Lists the settings files present under a data home and checks whether each one parses, producing
 * the findings for the Settings area. ReadAll builds a fixed order of candidates, each paired with
 * its own rules function. It keeps only files that exist and runs each file's rules, which give
 * null when the file is clean, a Fix when it won't parse, or a Note for the retired file. Findings
 * folds those readings into report lines: one Ok line naming every clean file, then each file's
 * own finding in ReadAll's order. The rules share Unparsed to build Fix findings, and LineOf to
 * pull a "line N" prefix out of parser messages so the repair can name that line.
 */
using Qualelia.Core.Agents;
using Qualelia.Core.Audit;
using Qualelia.Core.Projects;
using Qualelia.Core.Recent;
using Qualelia.Core.Recommendations;
using Qualelia.Core.Settings;

namespace Qualelia.Core.Health;

/// <summary>
/// One settings file's name and where it lies, with what is wrong about it,
/// if anything — the reading behind one finding of
/// <see cref="HealthArea.Settings" />.
/// </summary>
/// <param name="Name">The file's name, as the report lists it.</param>
/// <param name="Path">The file's full path.</param>
/// <param name="Finding">
/// What is wrong about the file — <c>Fix</c> when it will not parse;
/// <c>Note</c> when it is an old file qualelia no longer reads at all;
/// otherwise <c>null</c>.
/// </param>
public sealed record SettingsReading(
	string Name,
	string Path,
	HealthFinding? Finding)
{
	/// <summary>
	/// The settings area's one subject — the word the report's columns hold.
	/// </summary>
	private const string Subject = "settings";

	/// <summary>
	/// The settings files that exist under <paramref name="home" />: the app
	/// settings, the shared agent rules, each vault's agent rules, the
	/// recently-opened list, the project mappings, the dismissed
	/// recommendations, and the retired policy file — absent ones are not read.
	/// </summary>
	/// <param name="home">The data home's path.</param>
	/// <returns>Every file there, in the report's order.</returns>
	public static IReadOnlyList<SettingsReading> ReadAll(string home)
	{
		// Each candidate carries its rules as a delegate taking the listed name and path. This
		// lets vault files capture the data home in a closure while the other files use plain
		// method groups.
		var candidates = new List<(string Name, string Path, Func<string, string, HealthFinding?> Rules)>
		{
			(
				"app.toml",
				QualeliaHome.SettingsPath(home),
				AppToml),
			(
				"agents.toml",
				QualeliaHome.SharedAgentsPath(home),
				SharedAgentsToml)
		};
		// Vault rule files go straight after the shared agents.toml, so the report lists all agent
		// rules together, already sorted by VaultRules.
		candidates.AddRange(VaultRules(home));
		candidates.Add((
			"recent.toml",
			QualeliaHome.RecentPath(home),
			RecentToml));
		candidates.Add((
			"projects.json",
			QualeliaHome.ProjectsPath(home),
			ProjectsJson));
		candidates.Add((
			"recommendations.json",
			QualeliaHome.RecommendationsPath(home),
			RecommendationsJson));
		candidates.Add((
			"policy.toml",
			QualeliaHome.PolicyPath(home),
			RetiredPolicy));

		// The existence filter runs before any rules, so an absent file is neither parsed nor
		// reported; the surviving files keep the candidate order.
		return [.. candidates
			.Where(file => File.Exists(file.Path))
			.Select(file => new SettingsReading(
				file.Name,
				file.Path,
				file.Rules(file.Name, file.Path)))];
	}

	/// <summary>
	/// The settings area's findings — one <c>Ok</c> finding naming the files
	/// that parse, when any do, then each file's own finding.
	/// </summary>
	/// <param name="files">The reading's files.</param>
	/// <returns>What they say, in order.</returns>
	/// <exception cref="System.ArgumentNullException"><paramref name="files"/> is <see langword="null"/>.</exception>
	public static IReadOnlyList<HealthFinding> Findings(
		IReadOnlyList<SettingsReading> files)
	{
		ArgumentNullException.ThrowIfNull(files);
		// An empty list still yields one Ok line, so the area never reports nothing at all.
		if (files.Count == 0)
			return
			[
				new HealthFinding(
					HealthArea.Settings,
					Subject,
					HealthStatus.Ok,
					"no settings files yet")
			];

		// Gathers the names of files with no finding, which are the ones that parsed; they are
		// summed up in one line rather than one line each.
		var parsed = files
			.Where(file => file.Finding is null)
			.Select(file => file.Name)
			.ToList();
		// OfType drops the null findings, leaving only Fix and Note findings in file order.
		var details = files
			.Select(file => file.Finding)
			.OfType<HealthFinding>()
			.ToList();
		if (parsed.Count > 0)
		{
			// Example: ["app.toml"] reads "app.toml parses", while two or more names, joined by
			// HealthCheck.Joined, end in "parse".
			var plural = parsed.Count == 1 ? " parses" : " parse";
			var summary = HealthCheck.Joined(parsed) + plural;
			// The summary goes in at index 0 so it comes before the per-file findings; when every
			// file has a finding, there is no Ok line.
			details.Insert(
				0,
				new HealthFinding(
					HealthArea.Settings,
					Subject,
					HealthStatus.Ok,
					summary));
		}

		return details;
	}

	/// <summary>
	/// What the app's settings file says when it will not parse — the
	/// parser's message, and a repair naming the line it stopped on when it
	/// names one.
	/// </summary>
	/// <param name="name">As the report lists it.</param>
	/// <param name="path">Where it lies.</param>
	/// <returns><c>null</c> when it parses; otherwise a <c>Fix</c> finding.</returns>
	private static HealthFinding? AppToml(
		string name,
		string path)
	{
		if (AppSettings.TryLoad(path, out _, out var problem))
			return null;

		// The raw parser message is searched here, so a repair names a line only when the message
		// itself opens with "line N:".
		var line = LineOf(problem);
		var fix = line is null
			? "fix or delete it, then run `qualelia use <path>`; deleting also resets the app's preferences, and how long the agent log is kept goes back to one year"
			: $"fix {line}, or delete it and run `qualelia use <path>`; deleting also resets the app's preferences, and how long the agent log is kept goes back to one year";

		return Unparsed(name, problem, path, fix);
	}

	/// <summary>
	/// Which <c>agents/`…`.toml</c> rules file lies under
	/// <paramref name="home" />'s <c>agents</c> directory, in ordinal order.
	/// </summary>
	/// <remarks>
	/// A directory that cannot be listed is read as having no rules files.
	/// </remarks>
	/// <param name="home">The data home's path.</param>
	/// <returns>One candidate per file.</returns>
	private static IEnumerable<(string Name, string Path, Func<string, string, HealthFinding?> Rules)> VaultRules(string home)
	{
		var directory = QualeliaHome.AgentsDirectory(home);
		string[] paths;
		try
		{
			// A missing directory gives no files without trying to list it.
			paths = Directory.Exists(directory)
					? Directory.GetFiles(directory, "*.toml")
					: [];
		}
		catch (Exception exception) when (exception is
				 IOException or UnauthorizedAccessException)
		{
			paths = [];
		}

		// Ordinal sorting gives a stable, culture-free order whatever order GetFiles returns;
		// "B.toml" sorts before "a.toml".
		return paths
			.Order(StringComparer.Ordinal)
			.Select(path => (
				"agents/" + System.IO.Path.GetFileName(path),
				path,
				(Func<string, string, HealthFinding?>)((name,
				 file) => AgentsToml(name, file, home))));
	}

	/// <summary>
	/// The finding an unparsable shared rules file reads as: the parser's
	/// cause, that no vault takes its rules, and that deleting it is the
	/// repair because each vault keeps its own rules now.
	/// </summary>
	/// <param name="name">The name shown to the user.</param>
	/// <param name="path">The rules file's path.</param>
	/// <returns><c>null</c> when it parses; otherwise the finding.</returns>
	private static HealthFinding? SharedAgentsToml(
		string name,
		string path)
	{
		// The home id path is taken from the directory holding the shared file, whereas vault
		// files pass the data home. The null-forgiving operator relies on the path having a parent
		// directory.
		AgentRulesFile rules = new(path, QualeliaHome.HomeIdPath(System.IO.Path.GetDirectoryName(path)!));
		if (rules.TryRead(out _, out var problem))
			return null;

		// Strips a leading "path: " so the message does not repeat the path the finding already
		// holds in Where; for example, "/h/agents.toml: bad key" becomes "bad key".
		var cause = problem.StartsWith(
			path + ": ",
			StringComparison.Ordinal)
			? problem[(path.Length + 2)..]
			: problem;

		return Unparsed(
			name,
			cause + "; no vault takes its rules, so every vault asks about every value",
			path,
			"delete it; each vault keeps its own rules now");
	}

	/// <summary>
	/// The finding a vault's agent rules file that will not parse reads as:
	/// agents are refused until it is fixed, and the repair names the line
	/// the parser stopped on when it names one.
	/// </summary>
	/// <param name="name">The name shown to the user.</param>
	/// <param name="path">The rules file's path.</param>
	/// <param name="home">The data home's path.</param>
	/// <returns><c>null</c> when it parses; otherwise the finding.</returns>
	private static HealthFinding? AgentsToml(
		string name,
		string path,
		string home)
	{
		AgentRulesFile rules = new(path, QualeliaHome.HomeIdPath(home));
		if (rules.TryRead(out _, out var problem))
			return null;
		var cause = problem.StartsWith(
			path + ": ",
			StringComparison.Ordinal)
			? problem[(path.Length + 2)..]
			: problem;
		var line = LineOf(cause);
		var what = line is null
			? path
			: line + " of " + path;

		return Unparsed(
			name,
			cause + "; agents are refused until it is fixed",
			path,
			"fix " + what + ", or delete it to ask about every value again");
	}

	/// <summary>
	/// The finding a recently-opened list that will not parse reads as: what
	/// <see cref="RecentVaults" /> says is wrong with it, and that deleting it
	/// forgets only the list.
	/// </summary>
	/// <param name="name">The name shown to the user.</param>
	/// <param name="path">The recents file's path.</param>
	/// <returns><c>null</c> when it parses; otherwise a <c>Fix</c> finding.</returns>
	private static HealthFinding? RecentToml(
		string name,
		string path)
	{
		// The loader's own message becomes the finding's text unchanged.
		if (RecentVaults.TryLoad(path, out _, out var problem))
			return null;
		return Unparsed(
			name,
			problem,
			path,
			"delete it; the app forgets only its list of recent vaults");
	}

	/// <summary>
	/// The finding unreadable project mappings read as, with what deleting
	/// them forgets.
	/// </summary>
	/// <param name="name">The name shown to the user.</param>
	/// <param name="path">The projects file's path.</param>
	/// <returns><c>null</c> when it parses; otherwise a <c>Fix</c> finding.</returns>
	private static HealthFinding? ProjectsJson(
		string name,
		string path)
	{
		// ProjectMappings reports no reason, so the finding can only say the file could not be
		// read.
		if (ProjectMappings.TryLoad(path, out _))
			return null;
		return Unparsed(
			name,
			"could not be read",
			path,
			"fix or delete it; deleting forgets which folder each environment runs in");
	}

	/// <summary>
	/// The finding unreadable dismissals read as: deleting them shows the
	/// dismissed recommendations again.
	/// </summary>
	/// <param name="name">The name shown to the user.</param>
	/// <param name="path">The dismissals file's path.</param>
	/// <returns><c>null</c> when it parses; otherwise a <c>Fix</c> finding.</returns>
	private static HealthFinding? RecommendationsJson(
		string name,
		string path)
	{
		// The dismissals loader also gives no reason, hence the same generic wording.
		if (RecommendationDismissals.TryLoad(path, out _))
			return null;
		return Unparsed(
			name,
			"could not be read",
			path,
			"delete it; recommendations you dismissed show again");
	}

	/// <summary>
	/// The finding a file qualelia no longer reads at all reads as — a
	/// <c>Note</c>, pointing at where each vault's agent rules are kept now.
	/// </summary>
	/// <param name="name">The name shown to the user.</param>
	/// <param name="path">The retired file's path.</param>
	/// <returns>The note.</returns>
	private static HealthFinding RetiredPolicy(
		string name,
		string path) => new(
			HealthArea.Settings,
			name,
			HealthStatus.Note,
			"qualelia no longer reads it; each vault's agent rules are kept in agents/")
	{
		Where = path
	};

	/// <summary>
	/// What a file that will not parse reads as — the fields every finding of
	/// the area carries, set for it.
	/// </summary>
	/// <param name="name">The name shown to the user.</param>
	/// <param name="says">What is wrong.</param>
	/// <param name="path">Where the file lies.</param>
	/// <param name="fix">The repair.</param>
	/// <returns>The finding.</returns>
	private static HealthFinding Unparsed(
		string name,
		string says,
		string path,
		string fix) => new(
			HealthArea.Settings,
			name,
			HealthStatus.Fix,
			says)
		{
			Where = path,
			Fix = fix
		};

	/// <summary>
	/// The <c>line N</c> prefix a parsing problem's message opens with, up to
	/// its colon — so a report can name the line that stopped the file being
	/// read; null for a problem without one.
	/// </summary>
	/// <param name="problem">The parser's problem.</param>
	/// <returns>The prefix, or null.</returns>
	private static string? LineOf(string problem)
	{
		// Only the first colon counts. A colon at position 5 or earlier leaves no room for digits
		// after "line ", so "line : x" gives null.
		var colon = problem.IndexOf(':', StringComparison.Ordinal);
		if (colon <= "line ".Length)
			return null;

		return problem.StartsWith("line ", StringComparison.Ordinal) &&
				int.TryParse(
					problem.AsSpan("line ".Length, colon - "line ".Length),
					System.Globalization.NumberStyles.None,
					System.Globalization.CultureInfo.InvariantCulture,
					out _)
			? problem[..colon]
			: null;
	}
}
