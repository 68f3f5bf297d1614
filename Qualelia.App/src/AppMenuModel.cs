/*
 * Models the app's menus as records: an AppMenuGroup holds a list of entries, and each entry is a
 * separator, a submenu or a command. AppCommandHost carries the session, the view-model sources
 * and the optional platform actions that those commands call. Commands hold delegates rather than
 * values, so their header, visibility and run check are worked out again on every read. Reword
 * lets a holder announce that the header may now read differently. Most host actions are nullable,
 * and a null action means the platform or window offers nothing for that entry.
 */
using System;
using System.Collections.Generic;
using Avalonia.Input;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;

namespace Qualelia.App;

/// <summary>
/// Abstract base so separators, submenus and commands can share one entry list; AppMenuGroup does
/// not derive from it, so a group cannot sit inside an entry list.
/// </summary>
internal abstract record AppMenuEntry;

/// <summary>
/// Carries no data, so by record equality any two separators compare equal.
/// </summary>
internal sealed record AppMenuSeparator : AppMenuEntry;

/// <summary>
/// Entries is a delegate, so the submenu's items are produced each time it is invoked rather than
/// fixed when the record is built.
/// </summary>
internal sealed record AppSubmenu(string Header, Func<IReadOnlyList<AppMenuEntry>> Entries) : AppMenuEntry;

internal sealed record AppMenuGroup(string Header, IReadOnlyList<AppMenuEntry> Entries);

/// <summary>
/// Keys may be empty, and then Shown is null; with two gestures only the first is Shown. CanRun and
/// Run are held side by side, and nothing here makes Run check CanRun first.
/// </summary>
internal sealed record AppCommand(
	string Header,
	IReadOnlyList<KeyGesture> Keys,
	Func<bool> CanRun,
	Action Run) : AppMenuEntry
{
	/// <summary>When set, whether the command's key chord may run. Null for the ordinary
	/// commands.</summary>
	internal Func<bool>? ChordCanRun { get; init; }

	/// <summary>The primary gesture <see cref="AppCommands.ForChord"/> binds; the first of
	/// <see cref="Keys"/>. Null marks a command with no chord — an in-app flow.</summary>
	internal KeyGesture? Shown => Keys.Count > 0 ? Keys[0] : null;

	/// <summary>The live header; null for a fixed header.</summary>
	internal Func<string>? Says { get; set; }

	/// <summary>The header to announce — <see cref="Says"/> where one rewords it.</summary>
	internal string HeaderNow => Says?.Invoke() ?? Header;

	/// <summary>Whether the command shows at all; null shows it always.</summary>
	internal Func<bool>? Shows { get; init; }

	/// <summary>Whether the command shows now; true where <see cref="Shows"/> is null.</summary>
	internal bool IsShown => Shows?.Invoke() ?? true;

	/// <summary>Raised when <see cref="Reword"/> runs.</summary>
	internal event Action? Reworded;

	/// <summary>
	/// Changes nothing itself: Header stays as built, and with no subscribers the call does
	/// nothing; listeners re-read HeaderNow, which calls Says when it is set and falls back to
	/// Header otherwise.
	/// </summary>
	internal void Reword() => Reworded?.Invoke();
}

/// <summary>What the commands act on — the window's session and the vaults beside it — and
/// the platform actions the menus reach.</summary>
internal sealed class AppCommandHost
{
	/// <summary>
	/// Required members must be set in the object initializer, so a host cannot be built without a
	/// session, a shell source and an unlock source.
	/// </summary>
	internal required AppVaultSession Session { get; init; }

	/// <summary>The open vaults, or null where none are given. A factory like Shell and Unlock, so
	/// a set the window is served after its commands are built is still the one they reach.</summary>
	internal Func<OpenVaults?> Vaults { get; init; } = () => null;

	/// <summary>
	/// Shell and Unlock are factories, so each call yields the view model current at that moment
	/// rather than one captured at construction.
	/// </summary>
	internal required Func<ShellViewModel> Shell { get; init; }

	internal required Func<UnlockViewModel> Unlock { get; init; }

	/// <summary>The focused element, or null where the platform cannot see focus.</summary>
	internal Func<IInputElement?>? Focused { get; init; }

	internal string? Home { get; init; }

	/// <summary>Shows the About screen, or null where none is listed.</summary>
	internal Action? About { get; init; }

	/// <summary>Ends the process, or null where none is listed.</summary>
	internal Action? Quit { get; init; }

	/// <summary>Open a further vault at the given path; null where the entry is not
	/// listed.</summary>
	internal Action<string>? OpenAnother { get; init; }

	/// <summary>The File menu's "New Window" command — null where the platform lists
	/// none.</summary>
	internal Action? OpenWindow { get; init; }

	/// <summary>Whether the open behind this host may prompt.</summary>
	internal Func<bool>? ShowPrompt { get; init; }

	/// <summary>Open an address in the operating system's own browser — null where none is
	/// listed.</summary>
	internal Action<Uri?>? OpenWeb { get; init; }

	/// <summary>Hide the app — null where the platform has none.</summary>
	internal Action? Hide { get; init; }

	/// <summary>Hide every other app — null where the platform has none.</summary>
	internal Action? HideOthers { get; init; }

	/// <summary>Show all apps again — null where the platform has none.</summary>
	internal Action? ShowAll { get; init; }

	/// <summary>Begin a find in the open vault; null where the window has no shell to
	/// search.</summary>
	internal Action? Search { get; init; }

	/// <summary>The update preference and check; null where the platform owns its update
	/// flow.</summary>
	internal AppUpdates? Updates { get; init; }

	/// <summary>The window the window-scoped commands bind to; null until the live window
	/// provides one.</summary>
	internal Func<Avalonia.Controls.Window?> Window { get; init; } = () => null;
}
