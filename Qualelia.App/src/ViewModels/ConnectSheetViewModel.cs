/*
 * Builds what the Connect sheet offers a person: a JSON server entry to copy, with a label only
 * when the typed name passes the name rules. The constructor picks whether the sheet starts in
 * hand setup. Name drives NameProblem, Config and whether the copy command may run, and every
 * change to Name re-raises all three. A Connect button hands its agent to the supplied callback
 * only when that agent offers Connect.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core.Agents;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;

namespace Qualelia.App.ViewModels;

/// <summary>
/// Drives the Connect control: a sheet that names its environment, offers the prompt to set it
/// up from a copy, and lists the agents on this machine with a Connect button each.
/// Names reach the server as an argument, because that is the one channel every MCP client this
/// sheet offers to set up shares.
/// </summary>
internal sealed partial class ConnectSheetViewModel : ObservableObject
{
	private readonly ClipboardCountdown _clipboard;
	private readonly Action<string, ToastTone> _toast;
	private readonly Action<AgentRow> _connect;

	internal ConnectSheetViewModel(
		IReadOnlyList<AgentRow> found,
		Action<AgentRow> connect,
		ClipboardCountdown clipboard,
		Action<string, ToastTone> toast,
		string name = "",
		bool offersSetupPrompt = false)
	{
		Found = found;
		OffersSetupPrompt = offersSetupPrompt;
		_connect = connect;
		_clipboard = clipboard;
		_toast = toast;
		Name = name;
		// Hand setup starts on when a name was passed in, or when nothing else is on offer: no
		// found agent offers Connect and no setup prompt is shown. For example, an empty name, two
		// agents with OffersConnect false and no prompt starts it on.
		SetsUpByHand = name.Length > 0 || (!found.Any(tool => tool.OffersConnect) && !offersSetupPrompt);
	}

	/// <summary>The text the copy button places - shared with the setup panel's Copy setup prompt.</summary>
	internal static string SetupPrompt => Strings.SetupPromptText;

	/// <summary>Whether offering the setup prompt for copying is this sheet's offering.</summary>
	internal bool OffersSetupPrompt { get; }

	/// <summary>The agents found on this machine.</summary>
	internal IReadOnlyList<AgentRow> Found { get; }

	/// <summary>Whether any agent is listed.</summary>
	internal bool HasFound => Found.Count > 0;

	/// <summary>The name the new connection has on a person's own authority.</summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(Config), nameof(NameProblem), nameof(HasNameProblem))]
	[NotifyCanExecuteChangedFor(nameof(CopyConfigCommand))]
	internal partial string Name { get; set; }

	/// <summary>Whether a person is setting up a connection by hand.</summary>
	[ObservableProperty]
	internal partial bool SetsUpByHand { get; set; }

	/// <summary>What is wrong with the name the connection has on a person's own authority, or the empty text.</summary>
	internal string NameProblem
	{
		get
		{
			var name = Name.Trim();
			// The && binds tighter than the ||, so a blank or all-space name reports no problem,
			// and any other name must be both named and valid; "  " gives the empty text.
			return name.Length <= 0 || AgentNames.IsNamed(name) && AgentNames.IsValid(name, out _)
				? string.Empty
				: Strings.ANameIsUpTo64CharactersWithNoQuoteOrSlash;
		}
	}

	/// <summary>Whether the name the connection has on a person's own authority will not be accepted.</summary>
	internal bool HasNameProblem => NameProblem.Length > 0;

	/// <summary>The server entry the copy button places - bare without a valid name, otherwise with a label.</summary>
	internal string Config => ServerEntry(HasNameProblem ? null : Name.Trim());

	/// <summary>The server entry an app's MCP settings take, for the name typed - bare without one.</summary>
	internal static string ServerEntry(string? label)
	{
		// A null or empty label gives the single argument mcp; any other label adds --client-label
		// and the label, so "cursor" gives mcp, --client-label, cursor.
		var arguments = label is not { Length: > 0 } ? new List<string> { "mcp" } : ["mcp", "--client-label", label];
		// Each argument is wrapped in double quotes as it stands, so the label passed in is the
		// one Config takes only after NameProblem came back empty.
		var quoted = string.Join(", ", arguments.Select(argument => $"\"{argument}\""));
		// The $$ raw string keeps single braces as literal JSON and makes only the doubled braces
		// around quoted a hole.
		return $$"""
			{
			  "mcpServers": {
			    "qualelia": {
			      "command": "qualelia",
			      "args": [{{quoted}}]
			    }
			  }
			}
			""";
	}

	/// <summary>The label a given name reaches the server as, or empty when it is not a name qualelia keeps.</summary>
	internal static string LabelFrom(string given)
	{
		ArgumentNullException.ThrowIfNull(given);
		// Folding lowercases, swaps every character outside letters, digits, '-', '.' and '_' for
		// '-', then trims hyphens, so "  My Agent! " becomes "my-agent".
		var folded = new string(given.Trim().ToLowerInvariant().Select(character =>
			char.IsAsciiLetterOrDigit(character) || character is '-' or '.' or '_' ? character : '-').ToArray()).Trim('-');
		// The cut to 64 characters comes after the trim, so a cut name can end in a hyphen;
		// AgentNames.IsNamed then decides whether anything is returned.
		folded = folded.Length > AgentNames.MaximumLength ? folded[..AgentNames.MaximumLength] : folded;
		return AgentNames.IsNamed(folded) ? folded : string.Empty;
	}

	/// <summary>
	/// CanExecute is re-checked whenever Name changes, through the NotifyCanExecuteChangedFor on
	/// Name.
	/// </summary>
	[RelayCommand(CanExecute = nameof(CanCopyConfig))]
	private async Task CopyConfigAsync()
	{
		if (_clipboard is null)
		{
			return;
		}

		// Resuming on the captured context lets the toast be raised back on the thread that ran
		// the command.
		await _clipboard.CopyPlainAsync(Config, Strings.ConfigurationCopied).ConfigureAwait(true);
		_toast(Strings.ConfigurationCopied, ToastTone.Success);
	}

	private bool CanCopyConfig() => !HasNameProblem;

	[RelayCommand]
	private void Connect(AgentRow tool)
	{
		// The property pattern also turns away a null tool.
		if (tool is { OffersConnect: true })
		{
			_connect(tool);
		}
	}
}
