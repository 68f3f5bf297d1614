/*
 * Gathers diagnostic facts for the Diagnostics page and copies them as plain lines, and runs the
 * crash-report switch and the list of waiting reports. Every fact is a computed property that
 * reads the session, home path, authority and crash state when it is read. Moving the switch,
 * agreeing to the terms and deleting a report all end in ReadReports, which rebuilds the rows and
 * re-raises the summary. The crash reporting, authority and clipboard may each be null, and every
 * member that uses them falls back to an off, empty or no-op result.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core.Terms;
using Qualelia.Core.Audit;

namespace Qualelia.App.ViewModels;

/// <summary>
/// Facts a person copies when reporting a problem: the app version, the vault and the home
/// path qualelia runs against, and whether other qualelia processes are answering agents.
/// Nothing here names a secret, a secret's size, or a var name.
/// </summary>
/// <remarks>
/// Computed per read, not cached: the snapshot updates when a person looks at the page.
/// </remarks>
internal sealed partial class DiagnosticsViewModel : ObservableObject
{
	private readonly AppVaultSession _session;
	private readonly string _home;
	private readonly CrashReporting _crashes;
	private readonly AppAuthority _authority;
	private readonly ClipboardCountdown _clipboard;

	/// <summary>The page's facts and crash-report state.</summary>
	internal DiagnosticsViewModel(AppVaultSession session, string home, CrashReporting crashes = null, AppAuthority authority = null, ClipboardCountdown clipboard = null)
	{
		ArgumentNullException.ThrowIfNull(session);
		_authority = authority;
		_clipboard = clipboard;
		_session = session;
		_home = home;
		_crashes = crashes;
		// The clipboard field never changes after construction, so whether the copy command can
		// run is fixed here.
		CopyCommand = new AsyncRelayCommand(CopyAsync, () => _clipboard is not null);
		// Reading in the constructor means Reports is already filled when a view first binds to
		// it.
		ReadReports();
	}

	/// <summary>The vault the app opened, for a person to compare with the vault a command reveals.</summary>
	internal string VaultPath => _session.VaultPath ?? "none";

	/// <summary>The locations qualelia reads and writes under the home directory.</summary>
	internal string HomePath => QualeliaHome.Resolve(_home);

	/// <summary>Whether QUALELIA_HOME overrides the default home directory.</summary>
	internal bool HomeIsOverridden => !string.IsNullOrEmpty(_home);

	/// <summary>Whether the arbiter is answering MCP requests.</summary>
	internal string AnsweringAgents => _authority?.Status is AuthorityStatus.Serving ? Strings.Yes : Strings.No;

	/// <summary>The answering authority's process, for telling two such copies apart.</summary>
	internal string AnsweringAgentsDetail => _authority?.Status is AuthorityStatus.Serving serving
		? string.Create(CultureInfo.InvariantCulture, $"process {serving.Owner.ProcessId} · unlock {serving.Session}")
		: string.Empty;

	/// <summary>The running version.</summary>
	internal string Version => Qualelia.Core.CoreInfo.Version;

	/// <summary>Places the facts on the system clipboard.</summary>
	internal AsyncRelayCommand CopyCommand { get; }

	/// <summary>Whether this copy of qualelia can send crash reports at all.</summary>
	internal bool HasCrashReports => _crashes is not null;

	/// <summary>Asks a view to open the crash terms as the point of decision.</summary>
	internal Action<TermsAgreementViewModel> AskTerms { get; set; }

	/// <summary>Whether crash reports are being sent - the switch's face. Turning it on asks the terms first when they have not been agreed to.</summary>
	internal bool SendCrashReports
	{
		// Without crash reporting the switch always reads off.
		get => _crashes?.IsOn ?? false;
		set
		{
			var crashes = _crashes;
			// A set to the value already held does nothing, so a bound toggle echoing the current
			// state raises no change and no reread.
			if (crashes is null || value == crashes.IsOn)
			{
				return;
			}

			// Turning on before the terms are agreed sends nothing; only the terms view's callback
			// can turn sending on, and with no AskTerms handler attached the switch stays off.
			if (value && !crashes.HasAgreed)
			{
				AskTerms?.Invoke(new TermsAgreementViewModel(
					TermsOfUse.Carried,
					Strings.AgreeingTurnsCrashReportsOn,
					() => TookAgreement(crashes)));
				return;
			}

			// A false result means the preference was not saved, which is when the message below
			// appears.
			var saved = crashes.SetSending(value);
			// Re-raising SendCrashReports makes a bound switch show the state the crash reporting
			// now holds, not the value that was set.
			CrashSwitchMoved();
			Message = saved
				? string.Empty
				: "That preference could not be saved, so it will not survive a restart. Check that qualelia's folder can be written, then change it again.";
		}
	}

	/// <summary>What went wrong the last time the crash-report switch moved, or the empty text.</summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(HasMessage))]
	internal partial string Message { get; private set; } = string.Empty;

	/// <summary>Whether <see cref="Message"/> holds anything to say.</summary>
	internal bool HasMessage => Message.Length > 0;

	/// <summary>The reports waiting to be sent, read from the folder.</summary>
	internal ObservableCollection<CrashReportRow> Reports { get; } = [];

	/// <summary>Whether any report is kept.</summary>
	internal bool HasReports => Reports.Count > 0;

	/// <summary>The crash-report line: what is waiting, and where it would go.</summary>
	internal string ReportsSummary
	{
		get
		{
			var crashes = _crashes;
			if (crashes is null)
			{
				return string.Empty;
			}

			// The cases are checked in order: off with nothing kept, then nothing kept at all,
			// then a count with Where's explanation appended.
			if (!crashes.IsOn && Reports.Count == 0)
			{
				return "Send crash reports is off, so none are kept.";
			}

			if (Reports.Count == 0)
			{
				return "No crash reports are waiting to be sent.";
			}

			// For example, two reports with sending on and an endpoint set give "2 crash reports
			// are waiting to be sent." and nothing more.
			return string.Create(CultureInfo.InvariantCulture,
				$"{Reports.Count} crash {(Reports.Count == 1 ? "report is" : "reports are")} waiting to be sent.") + Where();
		}
	}

	/// <summary>
	/// Where is called only from ReportsSummary after its null check, so _crashes is not null here.
	/// </summary>
	private string Where()
		=> !_crashes.IsOn
			? " Send crash reports is off, so none of them is sent."
			: _crashes.Endpoint is null
				? " This copy of qualelia was not built as one of its packages, so it sends none of them."
				: string.Empty;

	private void TookAgreement(CrashReporting crashes)
	{
		// Agreeing turns sending on in the same call; a false result means the agreement was not
		// kept in app.toml.
		var agreed = crashes.Agree(send: true);
		CrashSwitchMoved();
		Message = agreed
			? string.Empty
			: "Crash reports are on until you quit, because qualelia could not keep this in its settings file, app.toml.";
	}

	private void CrashSwitchMoved()
	{
		OnPropertyChanged(nameof(SendCrashReports));
		ReadReports();
	}

	private async Task CopyAsync()
	{
		if (_clipboard is null)
		{
			return;
		}

		// The lines come out as, for example, "Version: …", "Vault: none", the home path marked
		// when QUALELIA_HOME sets it, and "Yes" with the process and unlock detail while serving.
		var text = string.Join(
			Environment.NewLine,
			$"{Strings.Version}: {Version}",
			$"{Strings.Vault}: {VaultPath}",
			$"{Strings.QualeliaHome}: {HomePath}" + (HomeIsOverridden ? $" ({Strings.SetByQualeliaHome})" : string.Empty),
			$"{Strings.AnsweringAgents}: {AnsweringAgents}" + (AnsweringAgentsDetail.Length > 0 ? $" ({AnsweringAgentsDetail})" : string.Empty));
		await _clipboard.CopyPlainAsync(text, Strings.Diagnostics).ConfigureAwait(true);
	}

	private void ReadReports()
	{
		// Recomputed in full rather than diffed: at most a handful wait at once.
		Reports.Clear();
		// With no crash reporting the empty collection expression leaves Reports empty.
		foreach (var report in _crashes?.Waiting() ?? [])
		{
			Reports.Add(new CrashReportRow(report, Delete));
		}

		// ReportsSummary and HasReports are computed from Reports, so they are re-raised by hand
		// after every rebuild.
		OnPropertyChanged(nameof(ReportsSummary));
		OnPropertyChanged(nameof(HasReports));
	}

	private void Delete(CrashReportRow row)
	{
		// The list is rebuilt after the delete rather than losing one row, so it shows whatever
		// Waiting() returns next.
		_crashes?.Delete(row.Report);
		ReadReports();
	}
}
