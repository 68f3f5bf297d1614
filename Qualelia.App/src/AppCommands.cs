/*
 * Builds every command of the app once, each as an AppCommand with a label, key chords, a check
 * for whether it can run and an action. It then arranges them into the application menu, the menu
 * bar groups, the dock menu and the per-row context menus. Each check finds its target at the
 * moment it is asked. Unmodal() yields the shell only when nothing covers it, narrower helpers
 * cast its Content to one screen's view model, and Target<T>() takes the row a context menu was
 * opened on, or else the nearest data context above the keyboard focus. Key presses go through
 * ForChord. Context menus reuse the same commands, rebound by Bound so that _context holds their
 * row while they are asked or run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using Qualelia.App.Clipboard;
using Qualelia.App.Controls;
using Qualelia.App.Navigation;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Recent;

namespace Qualelia.App;

// every command there is, once. the window's own shortcuts, the menu bar above it, and
// the menu on Mac's dock are formed from in here, so a key can't answer for something the
// menu doesn't, nor a menu for something a window can't
internal sealed class AppCommands
{
    /// <summary>
    /// addresses handed to the host's OpenWeb by the two Help menu entries; each is turned into a
    /// Uri only when its entry runs.
    /// </summary>
    internal const string HelpAddress = "https://docs.example/help/";
    internal const string ProblemAddress = "https://code.example/project/issues";
    internal const string SourceAddress = "https://code.example/project";

    /// <summary>
    /// the host supplies every outside hook used here (window, shell, unlock screen, vault set,
    /// updater and plain callbacks); any of these may be null, and each command's check tests for
    /// that first.
    /// </summary>
    private readonly AppCommandHost _host;
    private readonly AppCommand _openVault;
    private readonly AppCommand _delete;
    private readonly AppCommand _sidebar;
    private readonly IReadOnlyList<AppMenuEntry> _itemMenu;
    private readonly IReadOnlyList<AppMenuEntry> _paneMenu;
    private readonly IReadOnlyList<AppMenuEntry> _trashMenu;
    private readonly IReadOnlyList<AppMenuEntry> _revisionMenu;
    private readonly IReadOnlyList<AppMenuEntry> _projectMenu;
    private readonly IReadOnlyList<AppMenuEntry> _stageMenu;
    private readonly IReadOnlyList<AppMenuEntry> _vaultMenu;
    private readonly IReadOnlyList<AppMenuEntry> _agentMenu;
    private readonly IReadOnlyList<AppMenuEntry> _fieldMenu;
    private readonly IReadOnlyList<AppMenuEntry> _attachmentMenu;
    private readonly IReadOnlyList<AppMenuEntry> _variableMenu;
    private readonly IReadOnlyList<AppMenuEntry> _memberMenu;
    private readonly IReadOnlyList<AppMenuEntry> _tokenMenu;
    private readonly IReadOnlyList<AppMenuEntry> _linkMenu;
    private readonly IReadOnlyList<AppMenuEntry> _reportMenu;
    private readonly IReadOnlyList<AppMenuEntry> _tagMenu;
    private readonly IReadOnlyList<AppMenuEntry> _noteKeyMenu;
    private readonly IReadOnlyList<AppMenuEntry> _lostTagMenu;
    private readonly IReadOnlyList<AppMenuEntry> _weakPasswordMenu;
    private readonly IReadOnlyList<AppMenuEntry> _reminderMenu;
    private readonly IReadOnlyList<AppMenuEntry> _pairingMenu;
    private readonly IReadOnlyList<AppMenuEntry> _browserHostMenu;
    /// <summary>
    /// the row a bound context-menu command is being asked or run for; null outside of On, which is
    /// when Target&lt;T&gt;() falls back to the focus.
    /// </summary>
    private object? _context;

    /// <summary>
    /// one separator instance, shared by every menu list built here.
    /// </summary>
    private static readonly AppMenuSeparator _line = new();

    internal static string ImportHeader => Strings.ImportFromAnotherAppLabel;

    internal static string GenerateHeader => Strings.GeneratePasswordXf22f07;

    /// <summary>
    /// mac left null takes the running OS; passing a value builds that platform's layout and chords
    /// anyway. host must not be null.
    /// </summary>
    internal AppCommands(AppCommandHost host, bool? mac = null)
    {
        ArgumentNullException.ThrowIfNull(host);
        _host = host;
        Mac = mac ?? OperatingSystem.IsMacOS();
        // the platform's command modifier: Meta (Cmd) on Mac, Control elsewhere; every Keys(...)
        // chord is built on it.
        var command = Mac ? KeyModifiers.Meta : KeyModifiers.Control;

        // one chord of key plus command modifier plus any extra, e.g. Keys(Key.H,
        // KeyModifiers.Alt) on Mac gives Meta+Alt+H, and Keys(Key.N, KeyModifiers.Shift) elsewhere
        // gives Control+Shift+N.
        KeyGesture[] Keys(Key key, KeyModifiers also = KeyModifiers.None) => [new(key, command | also)];

        // one View entry per place, answering both the digit row and the number pad, e.g. a
        // Shortcut of 3 gives command+D3 and command+NumPad3; it is refused while anything covers
        // the shell.
        AppCommand AtPlace(Destination place) => new(place.Title,
            [new KeyGesture(DigitKey(place.Shortcut), command), new KeyGesture(NumPadKey(place.Shortcut), command)],
            () => Unmodal() is not null, () => Unmodal()?.GoTo(place.Shortcut));

        // a File > New Item by Type entry: switches to the item list first, then starts an add of
        // that kind with its template as the parameter.
        AppCommand NewItemOfType(TemplateChoice kind) => new(kind.MenuLabel, [],
            () => Unmodal() is not null,
            () => OnItems(items => Commands.Press(items.BeginAddOfKindCommand, kind.Template)));

        void LockAll()
        {
            // a host with a vault set locks every unlocked vault; one without has a single
            // session, which is locked instead. Both record the lock as manual.
            if (_host.Vaults() is { } vaults) vaults.LockAllAsync(VaultLockReason.Manual);
            else _host.Session.LockAsync(VaultLockReason.Manual);
        }

        var about = new AppCommand(Strings.AboutQualelia, [],
            () => _host.About is not null, () => _host.About?.Invoke());
        // the update entry's label and visibility come from the updater on each ask, so it stays
        // hidden until IsAvailable is true and is named by UpdateHeader.
        var update = new AppCommand(Strings.UpdateToValue, [],
            () => _host.Updates?.UpdateCommand.CanExecute(null) == true,
            () => _host.Updates?.UpdateCommand.Execute(null))
        {
            Says = () => _host.Updates?.UpdateHeader ?? Strings.UpdateToValue,
            Shows = () => _host.Updates?.IsAvailable == true
        };
        // only an updater present now is followed; its Changed event makes the entry reread Says
        // and Shows.
        if (_host.Updates is { } updates) updates.Changed += update.Reword;
        var preferences = new AppCommand(Strings.SettingsLabel, Keys(Key.OemComma),
            () => Unmodal() is not null, () => Go(DestinationKind.Settings));
        var quit = new AppCommand(Strings.QuitQualelia, Keys(Key.Q),
            () => _host.Quit is not null, () => _host.Quit?.Invoke());

        // the Mac application menu adds Hide, Hide Others and Show All around the shared about,
        // update, settings and quit entries.
        AppMenu = Mac
            ? [about, update, _line, preferences, _line,
                new AppCommand(Strings.HideQualelia, Keys(Key.H),
                    () => _host.Hide is not null, () => _host.Hide?.Invoke()),
                new AppCommand(Strings.HideOthers, Keys(Key.H, KeyModifiers.Alt),
                    () => _host.HideOthers is not null, () => _host.HideOthers?.Invoke()),
                new AppCommand(Strings.ShowAll, [],
                    () => _host.ShowAll is not null, () => _host.ShowAll?.Invoke()),
                _line, quit]
            : [about, update, _line, preferences, _line, quit];

        // kept in a field because the dock and the Open Recent entries reuse its check and header.
        _openVault = new AppCommand(Strings.OpenVault, Keys(Key.O),
            CanOpenVault, () => OpenVault(null));
        // enabled while anything is unlocked: at least one vault in the vault set, or the single
        // session.
        var lockVaults = new AppCommand(Strings.LockLabel, Keys(Key.L),
            () => _host.Vaults() is { } vaults ? vaults.Unlocked.Count > 0 : _host.Session.IsUnlocked,
            () =>
            {
                // the shell is handed LockAll; when it answers true the locking is left to it, and
                // a false answer or no shell at all locks here and now.
                if (_host.Shell()?.AsksBeforeDroppingShare(ShareLeave.Lock, LockAll) != true) LockAll();
            });

        // the pairing passed to the remove command is the row a menu was opened on, or the one
        // around the focus.
        var removePairing = Routed(Strings.RemovePairing,
            () => Settings()?.BrowserFill, browser => browser.AskRemoveCommand,
            browser => Target<PairingItem>());
        // the label follows the targeted browser row's ActionName, falling back to the generic
        // text when there is none.
        var browserHere = Routed(Strings.TurnOnForThisBrowser,
            () => Settings()?.BrowserHosts, hosts => hosts.ChangeCommand,
            hosts => Target<BrowserHostRow>())
            with { Says = () => Target<BrowserHostRow>()?.ActionName ?? Strings.TurnOnForThisBrowser };

        var exportProject = Routed(Strings.ExportEnvQualeliaLabel,
            Project, project => project.Copy.ExportReferencesCommand);
        var newProject = Routed(Strings.NewProjectLabel,
            Unmodal, shell => shell.NewProjectCommand);
        // checks the shell's own ImportCommand, not just that the shell is uncovered.
        var importFile = new AppCommand(ImportHeader, [],
            CanImport, () =>
            {
                if (Unmodal() is { } shell) Commands.Press(shell.ImportCommand, null);
            });
        var importEnv = new AppCommand(Strings.ImportEnvLabel, [],
            () => Unmodal() is not null, () =>
            {
                if (Unmodal() is { } shell) Commands.Press(shell.ImportEnvCommand, null);
            });

        // File menu. Add Vault shows only when the shell has a vault set, Create and Restore only
        // on the unlock screen with no shell, Reload only once the shell reports HasVaultChanged,
        // and Forget Recent Vaults is refused while that confirmation is already showing. Both
        // new-item entries switch to the item list before they act.
        var file = new AppMenuGroup(Strings.FileMenu,
        [
            new AppCommand(Strings.NewItemLabel, Keys(Key.N), () => Unmodal() is not null,
                () => OnItems(items => Commands.Press(items.BeginAddCommand, null))),
            new AppCommand(Strings.NewItemFromTemplateLabel, Keys(Key.N, KeyModifiers.Shift),
                () => Unmodal() is not null, () => OnItems(items => Commands.Press(items.ChooseTemplateCommand, null))),
            Folder(Strings.NewItemByType, [.. TemplateChoice.All.Select(NewItemOfType)]),
            newProject,
            new AppCommand(GenerateHeader, [],
                () => Unmodal() is not null, () =>
                {
                    if (Unmodal() is { } shell) Commands.Press(shell.OpenGeneratorCommand, null);
                }),
            _line, _openVault,
            new AppSubmenu(Strings.OpenRecent, RecentEntries),
            Routed(Strings.AddVaultLabel,
                () => { var shell = Unmodal(); return shell?.Vaults is null ? null : shell; },
                shell => shell.OpenVaultCommand),
            Routed(Strings.CreateAVault, OpeningScreen, unlock => unlock.StartCreateCommand),
            Routed(Strings.RestoreABackupLabel, OpeningScreen, unlock => unlock.StartRestoreCommand),
            Routed(Strings.Reload,
                () => { var shell = Unmodal(); return shell is not null && shell.HasVaultChanged ? shell : null; },
                shell => shell.ReloadCommand),
            _line,
            new AppCommand(Strings.CloseWindow, Keys(Key.W),
                () => _host.Window() is { IsVisible: true },
                () => _host.Window()?.Close()),
            lockVaults,
            _line, importFile, importEnv,
            Routed(Strings.OpenShareLink, Unmodal, shell => shell.OpenShareLinkCommand),
            new AppCommand(Strings.ExportLabel, [],
                () => Unmodal() is not null, Export),
            exportProject,
            _line,
            Folder(Strings.ThisComputer,
                Routed(Strings.UseThisVaultForAgentsAndTheXb47c9a, Settings, s => s.UseThisVaultCommand),
                Routed(Strings.LinkTheQualeliaCommand, Settings, s => s.LinkCliCommand),
                Routed(Strings.ReplaceTheOtherQualelia,
                    () => { var s = Settings(); return s?.OffersCliReplace == true ? s : null; },
                    s => s.BeginReplaceCliCommand),
                removePairing, browserHere,
                Routed(Strings.ForgetRecentVaults,
                    () => { var s = Settings(); return s is { IsConfirmingForgetAll: false } ? s : null; },
                    s => s.AskForgetAllCommand)),
            Folder(Strings.QualeliaAccount,
                Routed(Strings.SignOut, () => Settings()?.Account, account => account.SignOutCommand),
                Routed(Strings.SignOutOfEveryComputerEllipsis, () => Settings()?.Account, account => account.AskSignOutEverywhereCommand),
                Routed(Strings.DeleteAccountEllipsis, () => Settings()?.Account, account => account.AskDeleteCommand))
        ]);
        // Mac deletes with Cmd+Backspace; elsewhere it is the bare Delete key, with no modifier.
        _delete = new AppCommand(Strings.Delete, Mac ? [new(Key.Back, KeyModifiers.Meta)] : [new(Key.Delete)],
            CanDelete, Delete);
        // Edit menu. ChordCanRun decides whether a key press runs the command, apart from whether
        // the menu entry is enabled. Redo, Cut, Paste and Select All never run from their chord,
        // so the focused control handles the keys itself, while Undo and Copy run from theirs only
        // when no text box will handle them.
        var edit = new AppMenuGroup(Strings.EditMenu,
        [
            new AppCommand(Strings.Undo, Keys(Key.Z),
                () => CanUndo(text: true), Undo) { ChordCanRun = () => CanUndo(text: false) },
            new AppCommand(Strings.Redo, Keys(Key.Z, KeyModifiers.Shift),
                () => Text()?.CanRedo == true, () => Text()?.Redo())
            { ChordCanRun = () => false },
            _line,
            new AppCommand(Strings.Cut, Keys(Key.X),
                () => Text()?.CanCut == true, () => Text()?.Cut()) { ChordCanRun = () => false },
            new AppCommand(Strings.Copy, Keys(Key.C),
                () => CanCopy(text: true), Copy) { ChordCanRun = () => CanCopy(text: false) },
            new AppCommand(Strings.Paste, Keys(Key.V),
                CanPaste, Paste) { ChordCanRun = () => false },
            new AppCommand(Strings.SelectAll, Keys(Key.A),
                () => Text()?.Text?.Length > 0, () => Text()?.SelectAll()) { ChordCanRun = () => false },
            _delete,
            _line,
            new AppCommand(Strings.FindMenu,
                Mac
                    ? [new(Key.F, command), new(Key.F, command | KeyModifiers.Alt), new(Key.K, command)]
                    : [new(Key.F, command), new(Key.K, command)],
                () => Unmodal() is not null, () => Unmodal()?.FocusSearch()),
            Routed(Strings.ClearSearch,
                () => { var i = Items(); return i?.ListEmptyOffersClearSearch == true ? i : null; },
                items => items.ClearSearchCommand),
            _line,
            Routed(Strings.ClearTheClipboardNow,
                () => { var c = Unmodal()?.Clipboard; return c is { IsCounting: true } ? c : null; },
                clipboard => clipboard.ClearNowCommand)
        ]);

        // Mac uses Ctrl+Cmd+S and other systems command+B; the label reads Show or Hide from the
        // shell's SidebarHidden whenever it is asked.
        _sidebar = new AppCommand(Strings.HideSidebar,
            Mac ? [new KeyGesture(Key.S, KeyModifiers.Control | KeyModifiers.Meta)] : Keys(Key.B),
            () => Unmodal() is not null, () => Unmodal()?.ToggleSidebar())
        { Says = () => _host.Shell()?.SidebarHidden == true ? Strings.ShowSidebar : Strings.HideSidebar };
        // enabled only when a table is in view and its IsOwnWay is false.
        var reset = new AppCommand(Strings.ResetListOrder, [],
            () => Unmodal()?.TableInView is { IsOwnWay: false },
            () => Unmodal()?.TableInView?.Reset());
        // zoom in answers command with either plus key, shifted or not, and the pad's Add key;
        // zoom out answers the minus key and the pad's Subtract key; actual size answers command+0
        // from either row.
        var zoom = new AppMenuEntry[]
        {
            new AppCommand(Strings.ZoomIn,
                [new(Key.OemPlus, command),
                 new(Key.OemPlus, command | KeyModifiers.Shift),
                 new(Key.Add, command)],
                () => WindowShows() && InterfaceZoom.CanEnlarge,
                InterfaceZoom.Enlarge),
            new AppCommand(Strings.ZoomOut,
                [new(Key.OemMinus, command), new(Key.Subtract, command)],
                () => WindowShows() && InterfaceZoom.CanReduce,
                InterfaceZoom.Reduce),
            new AppCommand(Strings.ActualSize, [new(Key.D0, command), new(Key.NumPad0, command)],
                () => WindowShows() && InterfaceZoom.CanReduce,
                InterfaceZoom.ActualSize)
        };

        // one entry per destination whose parent is Settings, each switching the shell to that
        // screen.
        var screens = Folder(Strings.SettingsScreens,
            [.. Destinations.All.Where(screen => screen.Parent == DestinationKind.Settings)
                .Select(screen => new AppCommand(screen.Title, [],
                    () => Unmodal() is not null, () => Go(screen.Kind)))]);
        var back = Routed(Strings.Back, Unmodal, shell => shell.BackCommand);
        // the label flips to Exit while the window is in FullScreen; Mac builds no such entry (see
        // the View menu below).
        var fullscreen = new AppCommand(Strings.EnterFullScreen, [new(Key.F11)],
            () => _host.Window() is { IsVisible: true }, ToggleFullScreen)
        { Says = () => _host.Window() is { WindowState: WindowState.FullScreen } ? Strings.ExitFullScreen : Strings.EnterFullScreen };

        // places first, then settings screens and Back; only non-Mac systems get the full-screen
        // entry.
        var view = new AppMenuGroup(Strings.ViewMenu,
            Mac
                ? [.. Destinations.Places.Select(AtPlace), screens, back, _line, _sidebar, reset, _line, .. zoom]
                : [.. Destinations.Places.Select(AtPlace), screens, back, _line, _sidebar, fullscreen, reset, _line, .. zoom]);

        // Mac's Window menu has Minimize on command+M, Zoom and Bring All to Front; elsewhere
        // Maximize relabels itself to Restore while the window is maximized.
        var window = new AppMenuGroup(Strings.WindowMenu,
            Mac
                ? new AppMenuEntry[]
                {
                    new AppCommand(Strings.Minimize, Keys(Key.M),
                        () => _host.Window() is { IsVisible: true },
                        () => SetState(WindowState.Minimized)),
                    new AppCommand(Strings.Zoom, [],
                        () => _host.Window() is { IsVisible: true }, Zoom),
                    _line,
                    new AppCommand(Strings.BringAllToFront, [],
                        () => _host.OpenWindow is not null,
                        BringAllToFront)
                }
                : new AppMenuEntry[]
                {
                    new AppCommand(Strings.Minimize, [],
                        () => _host.Window() is { IsVisible: true },
                        () => SetState(WindowState.Minimized)),
                    new AppCommand(Strings.Maximize, [],
                        () => _host.Window() is { IsVisible: true },
                        Zoom) { Says = () => _host.Window() is { WindowState: WindowState.Maximized }
                            ? Strings.RestoreWindowSize : Strings.Maximize }
                });

        var help = new AppMenuGroup(Strings.HelpMenu,
        [
            new AppCommand(Strings.QualeliaHelp, [],
                () => _host.OpenWeb is not null,
                () => _host.OpenWeb?.Invoke(new Uri(HelpAddress))),
            new AppCommand(Strings.ReportAProblem, [],
                () => _host.OpenWeb is not null,
                () => _host.OpenWeb?.Invoke(new Uri(ProblemAddress)))
        ]);

        // the only copy entry with its own chord, command+Shift+C; plain command+C is taken by
        // Copy in the Edit menu.
        var copyUser = Routed(Strings.CopyUsername, Pane, detail => detail.CopyUsernameCommand)
            with { Keys = Keys(Key.C, KeyModifiers.Shift) };
        var copyPassword = Routed(Strings.CopyPassword, Pane, detail => detail.CopyPasswordCommand);
        var copyUrl = Routed(Strings.CopyUrl, Pane, detail => detail.CopyUrlCommand);
        var copyReference = Routed(Strings.CopyReference, Pane, detail => detail.CopyReferenceCommand);
        var open = Routed(Strings.OpenUrl, Pane, detail => detail.OpenUrlCommand);
        var rotate = Routed(Strings.Rotate, Pane, detail => detail.RotateCommand);
        var renew = Routed(Strings.GenerateANewPasswordLabel, Pane, detail => detail.GeneratePasswordCommand);
        // add and replace share one command and split on CanAddTotp, so for a given pane only one
        // of the two can run.
        var addTotp = Routed(Strings.AddOneTimeCode,
            () => PaneOutOfEdit() is { CanAddTotp: true } detail ? detail : null,
            detail => detail.BeginSetTotpCommand);
        Func<EntryDetailViewModel?> withCode = () => PaneOutOfEdit() is { CanAddTotp: false } detail ? detail : null;
        var replaceTotp = Routed(Strings.ReplaceTheOneTimeCode, withCode, detail => detail.BeginSetTotpCommand);
        // remove, as replace, only where the item has a code.
        var removeTotp = Routed(Strings.RemoveTheOneTimeCode, withCode, detail => detail.RemoveTotpCommand);
        // one entry per kept template kind, each passing its kind as the parameter to the same
        // ChangeKindCommand.
        var changeKind = Folder(Strings.ChangeKind,
            [.. TemplateChoice.Kept.Select(kind => Routed(kind.Label, PaneOutOfEdit, detail => detail.ChangeKindCommand, _ => kind))]);
        // the label comes from the history's ToggleLabel, so it reads as show or hide.
        var history = Routed(Strings.ShowHistory, PaneOutOfEdit, detail => detail.History.ToggleCommand)
            with { Says = () => PaneOutOfEdit()?.History.ToggleLabel ?? Strings.ShowHistory };
        var fields = Routed(Strings.AddFieldLabel, PaneOutOfEdit, detail => detail.BeginAddFieldCommand);
        var attachments = Routed(Strings.AddAttachmentLabel, PaneOutOfEdit, detail => detail.Attachments.AddCommand);
        var edits = Routed(Strings.EditFieldsLabel, Pane, detail => detail.EditCommand);
        var duplicate = Routed(Strings.Duplicate, ItemsInView, items => items.DuplicateCommand);
        // the label reads from Pane() rather than PaneOutOfEdit(), so it still follows the item
        // while it is being edited, even though the command itself is refused then.
        var favorite = Routed(Strings.AddToFavorites, PaneOutOfEdit, detail => detail.ToggleFavoriteCommand)
            with { Says = () => Pane()?.FavoriteLabel ?? Strings.AddToFavorites };
        // the shell's share command is given the name of the item in the pane, or null when no
        // pane is open.
        var share = Routed(Strings.Share, Unmodal, shell => shell.ShareCommand,
            shell => Pane()?.Name);
        var restore = Routed(Strings.Restore, Trash, trash => trash.RestoreCommand);
        var purge = Routed(Strings.DeleteForGood, Trash, trash => trash.PurgeCommand);
        // copies the current one-time code on command+T, once the pane is out of edit and has a
        // TOTP section.
        var copyCode = Routed(Strings.CopyTheTOTPCode, () => PaneOutOfEdit()?.Totp, totp => totp.CopyCommand)
            with { Keys = Keys(Key.T) };
        // targets the revision selected in the pane's history; opening the revision context menu
        // sets that selection first.
        var copyRevisionPassword = Routed(Strings.CopyThisRevisionsPassword, () => PaneOutOfEdit()?.History.Selected, revision => revision.CopyPasswordCommand);
        var restoreRevision = Routed(Strings.RestoreThisRevision, PaneOutOfEdit, detail => detail.History.RestoreCommand);
        var empty = Routed(Strings.EmptyTrash, Trash, trash => trash.EmptyCommand);
        var copyValue = Routed(Strings.CopyValueMenu, Field, field => field.CopyValueCommand);
        var generate = Routed(Strings.GenerateValueLabel, Field, field => field.GenerateCommand);
        var hide = Routed(Strings.ProtectField, Field, field => field.ToggleProtectionCommand)
            with { Says = () => Field()?.ProtectionHeader ?? Strings.ProtectField };
        var drop = Routed(Strings.RemoveField, Field, field => field.RemoveCommand);
        var keepAs = Routed(Strings.SaveAttachmentLabel, Attachment, row => row.SaveCommand);
        var swap = Routed(Strings.ReplaceAttachmentLabel, Attachment, row => row.ReplaceCommand);
        var letGo = Routed(Strings.RemoveAttachment, Attachment, row => row.RemoveCommand);
        var addKey = Routed(Strings.AddVariable, Project, project => project.Paste.FocusCommand);
        var addProfile = Routed(Strings.AddStageLabel, Project, project => project.BeginAddProfileCommand);
        var addEntry = Routed(Strings.AddItem, EnvironmentInView, environment => environment.AddEntry);
        var runCommand = Routed(Strings.CopyRunCommand, Project, project => project.Copy.CopyRunCommandCommand);
        var copyAsDotEnv = Routed(Strings.CopyAsDotEnv, Project, project => project.Copy.CopyDotEnvCommand);
        var copyReferences = Routed(Strings.CopyReferences, Project, project => project.Copy.CopyReferencesCommand);
        var filePaste = Routed(Strings.PasteDotEnvLabel, Project, project => project.Paste.PasteCommand);
        var setUp = Routed(Strings.ChangeFolderLabel, Project, project => project.Folder.SetUpCommand);
        var copyValueOfKey = Routed(Strings.CopyValueMenu, Variable, variable => variable.CopyValueCommand);
        var swapIn = Routed(Strings.ReplaceValueLabel, Variable, variable => variable.ReplaceCommand);
        var dropKey = Routed(Strings.RemoveKey, Variable, variable => variable.RemoveCommand);
        // only while a project is open, and then on the member row a menu was opened on or the one
        // around the focus.
        var stopUsing = Routed(Strings.TakeOutOfThisStage,
            () => Project() is null ? null : Target<EnvMemberRow>(), member => member.Remove);
        var rename = Routed(Strings.RenameEnvironmentLabel, Project, project => project.BeginRenameCommand);
        var delete = Routed(Strings.DeleteEnvironmentLabel, Project, project => project.BeginDeleteCommand);
        var importEnvFile = Routed(Strings.ImportEnvLabel, Project, project => project.Folder.ChooseFileCommand);
        // enabled for an agent row with settings, unless that same row is already the one opened
        // in the agents screen.
        var agentSettings = new AppCommand(Strings.AgentSettingsLabel, [],
            () => Agents() is { } agents && Target<AgentRow>() is { HasSettings: true } taken
                && !(agents.IsOpened && ReferenceEquals(agents.Selected, taken)),
            OpenAgentSettings);
        // the agent passed is null while the agents screen shows a sheet, and the label follows
        // that agent's ConnectLabel.
        var connect = Routed(Strings.ConnectLabel, Agents, agents => agents.ConnectCommand,
            agents => AgentWithoutPane()) with { Says = () => AgentWithoutPane()?.ConnectLabel ?? Strings.ConnectLabel };
        var repair = Routed(Strings.RepairLabel, Agents, agents => agents.RepairCommand,
            agents => AgentWithoutPane()) with { Says = () => AgentWithoutPane()?.RepairLabel ?? Strings.RepairLabel };
        var disconnect = Routed(Strings.DisconnectLabel, Agents, agents => agents.DisconnectCommand,
            agents => AgentWithoutPane());
        // acts on the first waiting prompt; Waiting[0] is read only once HasWaiting is true, since
        // the target is null otherwise.
        var waiting = Routed(Strings.ShowThePrompt,
            () => Agents() is { HasWaiting: true } agents ? agents : null,
            agents => agents.ShowPromptCommand, agents => agents.Waiting[0]);
        var activity = Routed(Strings.Activity, Agents, agents => agents.OpenActivityCommand);
        var newToken = new AppCommand(Strings.NewTokenLabel, [],
            () => Unmodal() is not null, NewToken);
        var revoke = Routed(Strings.RevokeToken, Tokens,
            tokens => tokens.AskRevokeCommand, tokens => Target<ScopedTokenRow>());
        var verifyIntegrity = Routed(Strings.CheckLogIntegrity, Log, log => log.VerifyCommand);
        var logRefresh = Routed(Strings.Refresh, Log, log => log.RefreshCommand);
        var copyHash = Routed(Strings.CopyLatestHash, Log, log => log.CopyHashCommand);
        var showAll = Routed(Strings.ShowAll, () => Log() is { OffersShowAll: true } log ? log : null,
            log => log.ShowWholeLogCommand);
        // only on the item list; the label follows the targeted chip's RemoveLabel.
        var dropTag = Routed(Strings.RemoveTag, () => Items() is null ? null : Target<EntryTagChip>(),
            chip => chip.RemoveCommand) with { Says = () => Target<EntryTagChip>()?.RemoveLabel ?? Strings.RemoveTag };
        // the three review actions need the recommendations screen and a row still marked
        // NeedsReview; dismissed rows drop out of them.
        var moveToFields = Routed(Strings.MoveToFields,
            () => Recommendations() is not null && Target<RecommendationRow>() is
            { NeedsReview: true } row ? row : null,
            row => row.MoveCommand);
        var moveToStage = Routed(Strings.MoveToStage,
            () => Recommendations() is not null && Target<RecommendationRow>() is
            { NeedsReview: true } row ? row : null,
            row => row.AskMoveToStageCommand);
        var restoreTag = Routed(Strings.RestoreTag,
            () => Recommendations() is not null && Target<LostTagRow>() is
            { NeedsReview: true } row ? row : null,
            row => row.RestoreCommand);
        // the target is the row's own OpenCommand, so the command selector simply hands it back.
        var openItem = Routed(Strings.OpenItem,
            () => Recommendations() is null ? null : Target<IRecommendationRow>()?.OpenCommand,
            opening => opening);
        // the label follows the reminder row's PageLabel.
        var openPage = Routed(Strings.OpenUrl,
            () => Recommendations() is null ? null : Target<ReminderRow>(), row => row.OpenPageCommand)
            with { Says = () => Target<ReminderRow>()?.PageLabel ?? Strings.OpenUrl };
        // dismiss is offered only while the finding needs review, and Review Again only once it is
        // dismissed, so a finding never offers both.
        var dismiss = Routed(Strings.Dismiss,
            () => Finding() is { NeedsReview: true } finding ? finding : null, finding => finding.DismissCommand);
        var reviewAgain = Routed(Strings.ReviewAgain,
            () => Finding() is { IsDismissed: true } finding ? finding : null, finding => finding.ReviewAgainCommand);
        // Select All here is the recommendations screen's bulk selection, shown only when
        // OffersBulkMove is true; it is not the Edit menu's text Select All.
        var selectAll = Routed(Strings.SelectAll,
            () => Recommendations() is { OffersBulkMove: true } items ? items : null, items => items.SelectAllCommand);
        var moveSelected = Routed(Strings.MoveSelected,
            () => Recommendations() is { HasSelectedKeys: true } items ? items : null, items => items.MoveSelectedCommand);
        var checkStatus = Routed(Strings.CheckStatus, Links, links => links.RefreshCommand);
        // the label follows the targeted sharing row's RevokeLabel.
        var revokeLink = Routed(Strings.RevokeLink, Links, links => links.RevokeRowCommand,
            links => Target<SharingRow>()) with { Says = () => Target<SharingRow>()?.RevokeLabel ?? Strings.RevokeLink };
        // only while the shell's content is the diagnostics screen.
        var deleteReport = Routed(Strings.DeleteReport,
            () => Unmodal()?.Content is DiagnosticsViewModel ? Target<CrashReportRow>() : null,
            report => report.AskDeleteCommand);
        // refused for a vault row that is already locked.
        var lockVault = new AppCommand(Strings.LockThisVault, [],
            () => Unmodal() is not null && Target<VaultRow>() is { IsLocked: false },
            LockVault);
        // closing needs a vault set; a host holding a single session has none.
        var closeVault = new AppCommand(Strings.CloseVault, [],
            () => Unmodal() is { Vaults: not null } && Target<VaultRow>() is not null,
            CloseVault);

        // these lists are templates; ChooseRow hands back either the list itself, for the menus
        // that act on the selection, or a copy made by Bound.
        _itemMenu =
        [
            copyUser, copyPassword, copyCode, copyUrl, copyReference, open, _line,
            favorite, edits, changeKind, duplicate, share,
            rotate, renew, addTotp, replaceTotp, removeTotp, history,
            _line,
            _delete
        ];
        // the detail pane's own menu, used only when the pane right-clicked is the one Pane()
        // returns.
        _paneMenu = [copyUser, copyPassword, copyCode, copyUrl, open, _line, edits, favorite, share];
        _trashMenu = [restore, _line, purge, empty];
        _revisionMenu = [copyRevisionPassword, restoreRevision];
        // asks and runs the Rename of the stage column the menu was opened on.
        _stageMenu =
        [
            new AppCommand(Strings.RenameStageLabel, [],
                () => Target<EnvProfileColumn>() is { CanRename: true },
                () => Target<EnvProfileColumn>()?.Rename?.Execute(null))
        ];
        // shown through Bound with the project's list row as context, so Project() refuses a row
        // naming any project other than the open one.
        _projectMenu =
        [
            addKey, filePaste, importEnvFile, addProfile, addEntry,
            _line,
            copyAsDotEnv, copyReferences, runCommand, exportProject,
            _line,
            setUp, _line,
            rename, delete
        ];
        _vaultMenu =
        [
            lockVault,
            _line,
            closeVault
        ];
        _agentMenu =
        [
            agentSettings, connect, repair, _line, disconnect
        ];
        _fieldMenu =
        [
            copyValue, generate, hide,
            _line,
            drop
        ];
        _attachmentMenu =
        [
            keepAs, swap,
            _line,
            letGo
        ];
        _variableMenu =
        [
            copyValueOfKey, swapIn,
            _line,
            dropKey
        ];
        _memberMenu = [stopUsing];
        _tokenMenu =
        [
            newToken,
            _line,
            revoke
        ];
        _linkMenu =
        [
            checkStatus,
            _line,
            revokeLink
        ];
        _reportMenu = [deleteReport];
        _tagMenu = [dropTag];
        _noteKeyMenu =
        [
            openItem, moveToFields, moveToStage,
            _line,
            dismiss, reviewAgain
        ];
        _lostTagMenu =
        [
            openItem, restoreTag,
            _line,
            dismiss, reviewAgain
        ];
        _weakPasswordMenu =
        [
            openItem,
            _line,
            dismiss, reviewAgain
        ];
        _reminderMenu =
        [
            openPage, openItem,
            _line,
            dismiss, reviewAgain
        ];
        _pairingMenu = [removePairing];
        _browserHostMenu = [browserHere];
        // exposed on its own as well as through the File menu.
        NewProject = newProject;

        // shown only when the agents screen offers a setup prompt.
        var setupInstead = Routed(Strings.CopySetupPrompt,
            () => Agents() is { OffersSetupPrompt: true } agents ? agents : null,
            agents => agents.CopySetupPromptCommand);
        var connectAnAi = Routed(Strings.ConnectAnAIToolEllipsis,
            Agents, agents => agents.StartConnectCommand);

        // the menu bar, in order. Only the AppCommands at the top level of these groups and of
        // AppMenu answer key chords; anything inside a Folder answers only from the menu.
        Menus =
        [
            file,
            edit,
            new AppMenuGroup(Strings.ItemMenu,
            [
                copyUser, copyPassword, copyCode, copyUrl, copyReference, open, _line,
                edits, changeKind, duplicate, share, rotate, renew, addTotp, replaceTotp,
                removeTotp, history,
                _line,
                fields, attachments, dropTag,
                Folder(Strings.Field, copyValue, generate, hide, _line, drop),
                Folder(Strings.Attachment, keepAs, swap, _line, letGo),
                Folder(Strings.Revision, copyRevisionPassword, restoreRevision),
                _line,
                Folder(Strings.Trash, restore, purge, _line, empty),
                Folder(Strings.ShareLinks, checkStatus, revokeLink),
                Folder(Strings.Security, moveToFields, moveToStage, restoreTag, openItem, openPage, _line, dismiss, reviewAgain,
                    _line, selectAll, moveSelected)
            ]),
            new AppMenuGroup(Strings.Project,
            [
                addKey, filePaste, importEnvFile, addProfile, addEntry,
                _line,
                copyAsDotEnv, copyReferences, runCommand,
                _line,
                setUp, _line,
                rename, delete,
                _line,
                Folder(Strings.KeyMenu, copyValueOfKey, swapIn, _line, dropKey),
                stopUsing
            ]),
            new AppMenuGroup(Strings.Agents,
            [
                agentSettings, connect, repair, disconnect,
                _line,
                connectAnAi, setupInstead,
                _line,
                waiting,
                _line,
                activity, verifyIntegrity, copyHash, logRefresh, showAll,
                _line,
                newToken, revoke,
                _line,
                deleteReport
            ]),
            view, window, help
        ];

        // the dock menu is not part of All, so none of its entries answer a key chord; opening a
        // vault from here first brings up the window.
        Dock =
        [
            new AppCommand("Search…", [],
                () => _host.Search is not null,
                () => _host.Search?.Invoke()),
            lockVaults,
            new AppCommand(_openVault.Header, [],
                CanOpenVault,
                OpenVaultFromDock)
        ];
    }

    // what the window tells the menu, so the two stand on the same one
    internal void StartSearch() => Unmodal()?.StartSearch();
    /// <summary>
    /// rereads the sidebar entry's label after the shell shows or hides the sidebar.
    /// </summary>
    internal void SidebarChanged() => _sidebar.Reword();

    /// <summary>
    /// fixed at construction from the argument or the running OS.
    /// </summary>
    internal bool Mac { get; }

    internal IReadOnlyList<AppMenuEntry> AppMenu { get; }

    internal IReadOnlyList<AppMenuGroup> Menus { get; }

    internal AppCommand NewProject { get; }

    internal IReadOnlyList<AppMenuEntry> Dock { get; }

    // every command there is, once, each reached through the menu it is written under, so
    // no two places keep a list of their own. chords are read through these
    internal IEnumerable<AppCommand> All =>
        AppMenu.Concat(Menus.SelectMany(static menu => menu.Entries)).OfType<AppCommand>();

    /// <summary>
    /// takes the first command in All whose chords include exactly this key and modifier set and
    /// whose ChordCanRun, or CanRun when none is set, says yes now. A null result leaves the key to
    /// the focused control.
    /// </summary>
    internal AppCommand? ForChord(Key key, KeyModifiers modifiers) =>
        All.FirstOrDefault(command => command.Keys.Any(
            chord => chord.Key == key && chord.KeyModifiers == modifiers)
            && (command.ChordCanRun ?? command.CanRun)());

    // where the interface reasons about: the host's own answer when it gives one, and the
    // window's focus otherwise
    private IInputElement? Focus() =>
        _host.Focused is { } focused ? focused() : _host.Window()?.FocusManager?.GetFocusedElement();

    /// <summary>
    /// true only for a window that exists and is visible; zoom is refused otherwise.
    /// </summary>
    private bool WindowShows() => _host.Window() is { IsVisible: true };

    /// <summary>
    /// null unless the focus is a TextBox.
    /// </summary>
    private TextBox? Text() => Focus() as TextBox;

    /// <summary>
    /// MaskedInput counts as a field even though Text() does not return it.
    /// </summary>
    private bool InField() => Focus() is TextBox or MaskedInput;

    // a search box with nothing selected doesn't claim copy for itself
    private bool SearchHoldsNoSelection() =>
        Focus() is TextBox { Name: "ListSearch" } box && box.SelectionStart == box.SelectionEnd;

    /// <summary>
    /// null for a search box with only a caret, so Ctrl+C there falls through to copying the item.
    /// </summary>
    private TextBox? TextToCopy() => SearchHoldsNoSelection() ? null : Text();

    // the shell unless something sits on top of it: a dialog's boxes belong to it, not to
    // the page beneath it. Also null at the door, where there is no shell
    private ShellViewModel? Unmodal()
    {
        // every flag listed below covers the shell, and any one of them makes every shell-bound
        // command refuse.
        var shell = _host.Shell();
        if (shell is null || shell.HasImport || shell.HasShare || shell.HasReceived || shell.HasDiscardPrompt
            || shell.HasGeneratorDialog || shell.HasSheet || shell.HasHandedPrompt || shell.IsWaitingForTouch)
            return null;
        return shell;
    }

    /// <summary>
    /// null unless the shell is uncovered and showing the item list.
    /// </summary>
    private EntriesViewModel? Items() => Unmodal()?.Content as EntriesViewModel;

    // the list, unless a new item is being added to it
    private EntriesViewModel? ItemsInView() => Items() is { IsAdding: false } items ? items : null;

    // where its buttons act on the item, and since this shares the same buttons, with
    // each row's context menu
    private EntryDetailViewModel? Pane() => ItemsInView()?.Detail;

    // the things you change about an item only, not the add form it runs them through
    // too, which is where they are refused
    private EntryDetailViewModel? PaneOutOfEdit() => Pane() is { IsEditing: false } detail ? detail : null;

    /// <summary>
    /// does nothing while the shell is covered or absent.
    /// </summary>
    private void Go(DestinationKind kind)
    {
        if (Unmodal() is { } shell) shell.Current = Destinations.Of(kind);
    }

    /// <summary>
    /// acts only if, after the switch, the shell's content is the item list; otherwise act never
    /// runs.
    /// </summary>
    private void OnItems(Action<EntriesViewModel> act)
    {
        Go(DestinationKind.Entries);
        if (Items() is { } items) act(items);
    }

    /// <summary>
    /// switches to the tokens screen and opens its form only if that screen is now the content.
    /// </summary>
    private void NewToken()
    {
        Go(DestinationKind.Tokens);
        if (Tokens() is { } tokens) Commands.Press(tokens.OpenFormCommand, null);
    }

    /// <summary>
    /// export starts from the settings screen, so it switches there first and presses its
    /// ExportCommand only if settings is now the content.
    /// </summary>
    private void Export()
    {
        Go(DestinationKind.Settings);
        if (Unmodal()?.Content is SettingsViewModel settings) Commands.Press(settings.ExportCommand, null);
    }

    private bool CanImport() => Unmodal() is { } shell && shell.ImportCommand.CanExecute(null);

    /// <summary>
    /// with a shell, opening another vault needs an uncovered shell and an OpenAnother hook;
    /// without one, it depends on the unlock screen being able to browse.
    /// </summary>
    private bool CanOpenVault()
    {
        if (_host.Shell() is not null) return Unmodal() is not null && _host.OpenAnother is not null;
        return _host.Unlock() is { } unlock && unlock.BrowseCommand.CanExecute(null);
    }

    /// <summary>
    /// a null path means let the user choose: the shell's hook receives null, and the unlock screen
    /// browses instead of being offered a path.
    /// </summary>
    private void OpenVault(string? path)
    {
        if (_host.Shell() is not null)
        {
            _host.OpenAnother?.Invoke(path);
            return;
        }
        if (_host.Unlock() is not { } unlock) return;
        if (path is null) Commands.Press(unlock.BrowseCommand, null);
        else unlock.Offer(path);
    }

    /// <summary>
    /// the window is opened first so the chooser has somewhere to appear.
    /// </summary>
    private void OpenVaultFromDock()
    {
        _host.OpenWindow?.Invoke();
        OpenVault(null);
    }

    /// <summary>
    /// called each time Open Recent is opened, so the list is reread from disk; Clear is enabled
    /// only if that read found at least one vault.
    /// </summary>
    private IReadOnlyList<AppMenuEntry> RecentEntries()
    {
        var vaults = RecentVaults.Load(QualeliaHome.RecentPath(_host.Home));
        // the check captures this read's list, not a later one.
        var clear = new AppCommand(Strings.ClearMenu, [], () => vaults.Count > 0, ClearRecent);
        return
        [
            .. vaults.Select(vault => new AppCommand(
                DisplayTextSanitizer.Sanitize(Path.GetFileName(vault.Path), DisplayTextSanitizer.MaximumLength).Text, [],
                CanOpenVault, () => OpenVault(vault.Path))),
            _line,
            clear
        ];
    }

    /// <summary>
    /// on the unlock screen the screen forgets the list itself; elsewhere an empty list is written
    /// to the recent file.
    /// </summary>
    private void ClearRecent()
    {
        if (_host.Unlock() is { } unlock)
        {
            unlock.ForgetAll();
            return;
        }
        RecentVaults.Save(QualeliaHome.RecentPath(_host.Home), Array.Empty<RecentVault>());
    }

    /// <summary>
    /// a focused text box undoes its own typing and answers the menu only, never the chord (text
    /// false). Outside any field the chord and menu undo the item list, e.g. command+Z with a row
    /// focused presses UndoCommand.
    /// </summary>
    private bool CanUndo(bool text)
    {
        if (Focus() is TextBox box) return text && box.CanUndo;
        return !InField() && Items() is { CanUndo: true };
    }

    /// <summary>
    /// the text box's own undo comes first, and the list's undo runs only when no text box has
    /// focus.
    /// </summary>
    private void Undo()
    {
        if (Text() is { } box)
        {
            box.Undo();
            return;
        }
        if (Items() is { } items) Commands.Press(items.UndoCommand, null);
    }

    /// <summary>
    /// order decides what Ctrl+C copies: selected read-only text, then a text box (but not an
    /// empty-selection search box), then a focused revision's password, then the pane's password. A
    /// text box copies only from the menu; the other cases also copy from the chord.
    /// </summary>
    private bool CanCopy(bool text)
    {
        if (SelectedText() is not null) return true;
        if (TextToCopy() is { } box) return text && box.CanCopy;
        if (FocusedRevision() is { } revision) return revision.CopyPasswordCommand.CanExecute(null);
        // e.g. focus in the search box with nothing selected: TextToCopy is null, so the pane's
        // password is copied if it can be.
        return (!InField() || SearchHoldsNoSelection())
            && Pane() is { } detail && detail.CopyPasswordCommand.CanExecute(null);
    }

    /// <summary>
    /// a press-to-copy control whose data context is a revision row.
    /// </summary>
    private EntryRevisionRow? FocusedRevision() =>
        Focus() is PressToCopy { DataContext: EntryRevisionRow revision } ? revision : null;

    /// <summary>
    /// read-only text with something selected; an empty selection does not count.
    /// </summary>
    private SelectableTextBlock? SelectedText() =>
        Focus() is SelectableTextBlock { SelectedText.Length: > 0 } block ? block : null;

    /// <summary>
    /// follows the same order as CanCopy, so whatever made copy enabled is what gets copied.
    /// </summary>
    private void Copy()
    {
        if (SelectedText() is { } block)
        {
            block.Copy();
            return;
        }
        if (TextToCopy() is { } box)
        {
            box.Copy();
            return;
        }
        if (FocusedRevision() is { } revision)
        {
            Commands.Press(revision.CopyPasswordCommand, null);
            return;
        }
        if (Pane() is { } detail) Commands.Press(detail.CopyPasswordCommand, null);
    }

    /// <summary>
    /// only the two editable controls paste; everywhere else Paste is disabled.
    /// </summary>
    private bool CanPaste() => Focus() switch
    {
        TextBox box => box.CanPaste,
        MaskedInput masked => masked.CanPaste,
        _ => false
    };

    private void Paste()
    {
        switch (Focus())
        {
            case TextBox box:
                box.Paste();
                break;
            case MaskedInput masked:
                masked.Paste();
                break;
        }
    }

    /// <summary>
    /// names the same row types ChooseRow has a case for; a type added to one needs adding to the
    /// other.
    /// </summary>
    internal static bool HasContextMenu(object row) =>
        row is EntryRow or EntryDetailViewModel or TrashRow or EntryRevisionRow or EnvListRow
            or EnvProfileColumn or VaultRow or AgentRow or EntryFieldRow or EntryAttachmentRow
            or EnvKeyRow or EnvVariableRow or EnvMemberRow or ScopedTokenRow or SharingRow
            or CrashReportRow or EntryTagChip or RecommendationRow or LostTagRow or PasswordRow
            or ReminderRow or PairingItem or BrowserHostRow;

    /// <summary>
    /// the shell is checked again after ChooseRow, since choosing a row can set a selection first;
    /// a menu is returned only if nothing covers the shell once that has happened.
    /// </summary>
    internal IReadOnlyList<AppMenuEntry>? ContextMenu(object row)
    {
        if (Unmodal() is { } shell && ChooseRow(shell, row) is { } entries && Unmodal() is not null)
            return entries;
        return null;
    }

    // every row that has a menu of its own, selected first where its menu acts on the selection
    private IReadOnlyList<AppMenuEntry>? ChooseRow(ShellViewModel shell, object row)
    {
        switch (row)
        {
            // selecting the row makes it the pane's item, so the unbound item menu then acts on it
            // through Pane().
            case EntryRow entry:
                if (Items() is not { } items) return null;
                items.Selected = entry;
                return _itemMenu;
            // a pane other than the list's current one gets no menu.
            case EntryDetailViewModel detail:
                return ReferenceEquals(Pane(), detail) ? _paneMenu : null;
            case TrashRow trashed:
                if (Trash() is not { } trash) return null;
                trash.Selected = trashed;
                return _trashMenu;
            // the history selection is set on the pane's history, so the revision commands reach
            // it through History.Selected.
            case EntryRevisionRow revision:
                if (Items()?.Detail is not { } pane) return null;
                pane.History.Selected = revision;
                return _revisionMenu;
            // stage and project rows are bound so Target<EnvProfileColumn>() and Project() see the
            // row under the pointer.
            case EnvProfileColumn:
                return Project() is null ? null : Bound(_stageMenu, row);
            // the row is also selected, so the project it names becomes the one the project
            // commands act on.
            case EnvListRow listed:
                if (shell.Content is not EnvSetsViewModel sets) return null;
                sets.SelectedRow = listed;
                return Bound(_projectMenu, row);
            case VaultRow:
                return Bound(_vaultMenu, row);
            case AgentRow:
                return Agents() is null ? null : Bound(_agentMenu, row);
            case EntryFieldRow:
                return Items() is null ? null : Bound(_fieldMenu, row);
            case EntryTagChip:
                return Items() is null ? null : Bound(_tagMenu, row);
            case RecommendationRow:
                return Recommendations() is null ? null : Bound(_noteKeyMenu, row);
            case LostTagRow:
                return Recommendations() is null ? null : Bound(_lostTagMenu, row);
            case PasswordRow:
                return Recommendations() is null ? null : Bound(_weakPasswordMenu, row);
            case ReminderRow:
                return Recommendations() is null ? null : Bound(_reminderMenu, row);
            case PairingItem:
                return Settings() is null ? null : Bound(_pairingMenu, row);
            case BrowserHostRow:
                return Settings() is null ? null : Bound(_browserHostMenu, row);
            case EntryAttachmentRow:
                return Items() is null ? null : Bound(_attachmentMenu, row);
            // a key row with no variable behind it gets no menu; one with a variable shares the
            // variable menu.
            case EnvKeyRow key:
                return key.Variable is null || Project() is null ? null : Bound(_variableMenu, row);
            case EnvVariableRow:
                return Project() is null ? null : Bound(_variableMenu, row);
            case EnvMemberRow:
                return Project() is null ? null : Bound(_memberMenu, row);
            case ScopedTokenRow:
                return Tokens() is null ? null : Bound(_tokenMenu, row);
            case SharingRow:
                return Links() is null ? null : Bound(_linkMenu, row);
            // bound without a screen check here; deleteReport itself refuses outside the
            // diagnostics screen.
            case CrashReportRow:
                return Bound(_reportMenu, row);
            default:
                return null;
        }
    }

    // the same commands, each asked and run with the row it was opened on as the target
    private List<AppMenuEntry> Bound(IReadOnlyList<AppMenuEntry> entries, object row) =>
        entries.Select(entry =>
        {
            // separators and submenus are passed through unchanged; only commands are rebound.
            if (entry is not AppCommand command) return entry;
            // the copy keeps header and keys but asks and runs inside On, so every Target<T>()
            // call made meanwhile sees this row.
            var bound = command with
            {
                CanRun = () => On(row, command.CanRun),
                Run = () => On(row, () => { command.Run(); return true; })
            };
            // the copy's Says still reads with no row, so it is replaced by a row-bound reader, or
            // cleared when the command has none.
            var says = command.Says;
            bound.Says = says is not null ? () => On(row, says) : null;
            return bound;
        }).ToList();

    /// <summary>
    /// runs act with row as the context and then puts the previous one back.
    /// </summary>
    private T On<T>(object row, Func<T> act)
    {
        var previous = _context;
        _context = row;
        try
        {
            return act();
        }
        finally
        {
            // restored even when act throws, and a nested call gets back the outer row instead of
            // null.
            _context = previous;
        }
    }

    // the row a menu was opened on, and otherwise the nearest one around the focus
    private T? Target<T>() where T : class
    {
        // with a row in context, a type other than that row's yields null rather than falling back
        // to the focus; e.g. on an EntryRow menu Target<EntryTagChip>() is null.
        if (_context is not null) return _context as T;
        if (Focus() is not Visual visual) return null;
        // walks from the focused visual outward and returns the first data context of type T.
        return visual.GetSelfAndVisualAncestors()
            .OfType<StyledElement>()
            .Select(element => element.DataContext)
            .OfType<T>()
            .FirstOrDefault();
    }

    private RecommendationsViewModel? Recommendations() =>
        Unmodal()?.Content as RecommendationsViewModel;

    /// <summary>
    /// a recommendation row targeted while the recommendations screen is the content.
    /// </summary>
    private IRecommendationRow? Finding() =>
        Recommendations() is null ? null : Target<IRecommendationRow>();

    // setup for a vault is upstream of using one, and missing on any other screen, where
    // it names the wrong remedy, so it has no item there at all
    private UnlockViewModel? OpeningScreen() =>
        _host.Shell() is null ? _host.Unlock() : null;

    private AgentActivityViewModel? Agents() =>
        Unmodal()?.Content as AgentActivityViewModel;

    /// <summary>
    /// field and attachment rows count only while the item list is the content.
    /// </summary>
    private EntryFieldRow? Field() => Items() is null ? null : Target<EntryFieldRow>();

    private EntryAttachmentRow? Attachment() => Items() is null ? null : Target<EntryAttachmentRow>();

    /// <summary>
    /// null while the agents screen shows a sheet.
    /// </summary>
    private AgentRow? AgentWithoutPane() =>
        Agents() is { HasSheet: false } ? Target<AgentRow>() : null;

    private SettingsViewModel? Settings() => Unmodal()?.Content as SettingsViewModel;

    private ScopedTokensViewModel? Tokens() => Unmodal()?.Content as ScopedTokensViewModel;

    private LogViewModel? Log() => Unmodal()?.Content as LogViewModel;

    private SharingViewModel? Links() => Unmodal()?.Content as SharingViewModel;

    /// <summary>
    /// the open project, unless the context is a list row for some other project: e.g. a menu
    /// opened on row "web" while "api" is open gets null, so its project entries are refused. The
    /// names are compared ordinally.
    /// </summary>
    private EnvProjectViewModel? Project() =>
        (Unmodal()?.Content as EnvSetsViewModel)?.OpenProject is { } opened
            && (_context is not EnvListRow row || string.Equals(row.Name, opened.Name, StringComparison.Ordinal))
            ? opened : null;

    // what a right click's addition lands in: the column under the pointer, so a stage
    // button's item menu offers that stage's addition rather than the selection's; the
    // project's own menu runs with no row under it, and its own addition then lands in
    // the selected column, which is the column the buttons beside the list add to
    private EnvEnvironmentEntries? EnvironmentInView() =>
        Project() is { } project
            ? Target<EnvEnvironmentEntries>()
              ?? project.Environments.FirstOrDefault(
                  environment => string.Equals(environment.Name, project.SelectedProfile, StringComparison.Ordinal))
            : null;

    // the key's value and the key's removal need the project in view
    private EnvVariableRow? Variable() =>
        Project() is not null ? Target<EnvVariableRow>() ?? Target<EnvKeyRow>()?.Variable : null;

    /// <summary>
    /// a submenu that returns the same fixed entries every time it opens.
    /// </summary>
    private static AppSubmenu Folder(string header, params AppMenuEntry[] entries) =>
        new(header, () => entries);

    /// <summary>
    /// a keyless command over a view model's ICommand. It asks CanExecute with the parameter made
    /// from the target, and runs by finding the target again at that moment, so nothing goes stale
    /// between the two. The parameter is built anew each time.
    /// </summary>
    private static AppCommand Routed<T>(string header, Func<T?> target,
        Func<T, System.Windows.Input.ICommand> command, Func<T, object?>? parameter = null)
        where T : class =>
        new(header, [],
            () => target() is { } found && command(found).CanExecute(parameter?.Invoke(found)),
            () =>
            {
                // the target can be gone by the time the command runs; then nothing is pressed.
                var found = target();
                if (found is not null) Commands.Press(command(found), parameter?.Invoke(found));
            });

    /// <summary>
    /// null unless the shell is uncovered and showing the trash.
    /// </summary>
    private TrashViewModel? Trash() => Unmodal()?.Content as TrashViewModel;

    /// <summary>
    /// locks only the targeted row's vault, leaving the others open.
    /// </summary>
    private void LockVault()
    {
        if (Unmodal() is { } shell && Target<VaultRow>() is { } row) shell.LockAloneAsync(row.Vault);
    }

    /// <summary>
    /// the targeted vault is closed through the shell.
    /// </summary>
    private void CloseVault()
    {
        if (Unmodal() is { } shell && Target<VaultRow>() is { } row) shell.CloseVault(row.Vault);
    }

    /// <summary>
    /// opens the targeted agent's settings on the agents screen.
    /// </summary>
    private void OpenAgentSettings()
    {
        if (Agents() is { } agents && Target<AgentRow>() is { } row) agents.Open(row);
    }

    // a text box keeps its own Delete key
    private bool CanDelete() => !InField() && ItemsInView() is { } items && items.DeleteCommand.CanExecute(null);

    /// <summary>
    /// nothing is deleted unless the list is in view and not adding.
    /// </summary>
    private void Delete()
    {
        if (ItemsInView() is not { } items) return;
        Commands.Press(items.DeleteCommand, null);
    }

    /// <summary>
    /// does nothing when there is no window.
    /// </summary>
    private void SetState(WindowState state)
    {
        if (_host.Window() is { } window) window.WindowState = state;
    }

    /// <summary>
    /// Maximized goes back to Normal, and any other state, Minimized included, goes to Maximized.
    /// </summary>
    private void Zoom()
    {
        var window = _host.Window();
        SetState(window?.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized);
    }

    /// <summary>
    /// FullScreen goes back to Normal, and any other state goes to FullScreen.
    /// </summary>
    private void ToggleFullScreen()
    {
        var window = _host.Window();
        SetState(window?.WindowState == WindowState.FullScreen ? WindowState.Normal : WindowState.FullScreen);
    }

    /// <summary>
    /// opens the main window and then shows the prompt, each only if the host gave that hook.
    /// </summary>
    private void BringAllToFront()
    {
        _host.OpenWindow?.Invoke();
        _host.ShowPrompt?.Invoke();
    }

    // digit keys and the number pad, the two ways this app reaches a screen
    private static Key DigitKey(int digit) => Key.D0 + digit;
    /// <summary>
    /// e.g. a shortcut of 2 maps to NumPad2, one shortcut digit in each row.
    /// </summary>
    private static Key NumPadKey(int digit) => Key.NumPad0 + digit;
}
