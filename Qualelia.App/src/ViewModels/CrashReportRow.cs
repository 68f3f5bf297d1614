/*
 * Wraps one stored crash report as a row that flips between its heading, a delete confirmation and
 * its full text. The heading is built once, in the constructor, from the report's JSON. The view
 * and confirm commands only toggle flags. Deleting is left to the owning page, which gets the row
 * back through the callback.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.Core.CrashReports;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One crash report kept on this machine, shown on Diagnostics: a person can read it or
/// delete it.
/// </summary>
internal sealed partial class CrashReportRow : ObservableObject
{
	/// <summary>A row for the report, deleted through the page's own delete.</summary>
	internal CrashReportRow(CrashReport report, Action<CrashReportRow> delete)
	{
		ArgumentNullException.ThrowIfNull(report);
		ArgumentNullException.ThrowIfNull(delete);
		Report = report;
		Title = TitleOf(report);
		// Asking and cancelling only flip IsConfirming, which also switches Shown between the
		// heading and the question; nothing is deleted until DeleteCommand runs.
		AskDeleteCommand = new RelayCommand(() => IsConfirming = true);
		CancelDeleteCommand = new RelayCommand(() => IsConfirming = false);
		// The row does not remove itself; the page's callback gets this row and decides what
		// happens to the list.
		DeleteCommand = new RelayCommand(() => delete(this));
		ViewCommand = new RelayCommand(() => IsViewing = true);
		CloseViewCommand = new RelayCommand(() => IsViewing = false);
	}

	/// <summary>The report as kept.</summary>
	internal CrashReport Report { get; }

	/// <summary>The report's text, for the viewer.</summary>
	internal string Json => Report.Text;

	/// <summary>The report's heading.</summary>
	internal string Title { get; }

	/// <summary>Whether the report's text is swapped in for the row.</summary>
	[ObservableProperty]
	internal partial bool IsViewing { get; private set; }

	/// <summary>Swaps the reading in.</summary>
	internal RelayCommand ViewCommand { get; }

	/// <summary>Swaps the reading back out.</summary>
	internal RelayCommand CloseViewCommand { get; }

	/// <summary>Whether the row is asking before deleting.</summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(Shown))]
	internal partial bool IsConfirming { get; private set; }

	/// <summary>The row's heading, or the question while it asks before deleting.</summary>
	internal string Shown => IsConfirming ? Strings.DeleteThisReportItWontBeSent : Title;

	/// <summary>Asks before deleting.</summary>
	internal RelayCommand AskDeleteCommand { get; }

	/// <summary>Backs out of the confirmation.</summary>
	internal RelayCommand CancelDeleteCommand { get; }

	/// <summary>Deletes the report, through the page's own delete.</summary>
	internal RelayCommand DeleteCommand { get; }

	/// <summary>The heading, from the time and the exception type a report carries.</summary>
	/// <remarks>
	/// The occurrence's time the report already carries, not the time this viewer happened to
	/// open it.
	/// </remarks>
	private static string TitleOf(CrashReport report)
	{
		// JsonDocument.Parse throws on JSON it cannot read, so a malformed report fails the row's
		// constructor; the using releases the parsed document.
		using var document = JsonDocument.Parse(report.Json);
		var root = document.RootElement;
		// A missing occurred_on or exception type leaves null, which the interpolation prints as
		// nothing.
		var occurred = root.TryGetProperty("occurred_on", out var when) ? when.GetString() : null;
		// A run that ended unrecorded carries "exception": null, and no type.
		var exception = root.TryGetProperty("exception", out var values) && values.ValueKind == JsonValueKind.Object
			&& values.TryGetProperty("type", out var type)
			? type.GetString() : null;
		// The type is cut after its last dot, so "System.InvalidOperationException" shows as
		// "InvalidOperationException"; a type with no dot gives LastIndexOf -1, plus one is 0, and
		// the whole name stays.
		return $"Crash on {occurred} · {exception?[(exception.LastIndexOf('.') + 1)..]}";
	}
}
