/*
 * The settings view's frame in code: it loads the markup (SettingsView.axaml, through
 * InitializeComponent in SettingsView.axaml.cs), gives the paired browsers' list its rows
 * (SettingsView.PairedDevices) and holds the named controls that InitializeComponent looks up. The lookups of
 * controls the markup leaves out (open at login, the search chord's note, the settings' vault, learn
 * more about backups) find nothing and stay null.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Qualelia.App.ViewModels;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class SettingsView
{
    public SettingsView()
    {
        // InitializeComponent has to run first: it fills the fields below, and until then
        // PairingsList is null, so the two lines after it would do nothing.
        InitializeComponent();
        // The paired browsers' rows are SettingsView.PairedDevices', in rows separated by hairlines.
        PairingsList?.ItemsPanel = new FuncTemplate<Panel?>(BuildGroupedRows);
        // Only items of type PairingItem match this template. Its item and name-scope arguments
        // are ignored, and each match gets a fresh row whose bindings read Name, Summary, Identity
        // and IsConfirmingRemove from the item.
        PairingsList?.ItemTemplate = new FuncDataTemplate<PairingItem>((_, _) => BuildPairedDeviceRow());
    }

    /// <summary>
    /// Every field is nullable and is assigned by InitializeComponent, so any use elsewhere must
    /// allow for null wherever the markup lacks the control.
    /// </summary>
    private ComboBox? AgentVault;
    private TextBlock? CliLinkLine;
    private TextBlock? CliLinkNote;
    private Button? LinkCli;
    private Button? ReplaceCli;
    private TextBlock? ShellHookLine;
    private TextBlock? ShellHookNote;
    private Button? CopyShellHook;
    private Button? LinkCliForShellHook;
    private Border? CliReplaceForm;
    private Button? KeepCli;
    private Button? ConfirmReplaceCli;
    private ComboBox? LockAfter;
    private ToggleSwitch? LockWhenMinimized;
    private ToggleSwitch? StayInTray;
    private ToggleSwitch? OpenAtLogin;
    private TextBlock? SearchShortcutNote;
    private ComboBox? SearchShortcut;
    private ComboBox? SearchOpens;
    private ToggleSwitch? ReduceTransparency;
    private ListBox? ThemeChoice;
    private ToggleSwitch? CheckForUpdates;
    private TextBlock? UpdateStatus;
    private TextBlock? UpdateNotes;
    private ProgressBar? UpdateProgress;
    private Button? CheckForUpdatesNow;
    private Button? UpdateNow;
    private ComboBox? KeepLog;
    private ComboBox? ExpiryReminder;
    private TextBlock? RecentVaultsCount;
    private Button? AskForgetAll;
    private Border? ForgetAllForm;
    private Button? CancelForgetAll;
    private Button? ConfirmForgetAll;
    private ComboBox? SettingsVault;
    private TextBlock? AccessFactors;
    private Button? OpenAccessForm;
    private TextBlock? BackupsSummary;
    private Button? LearnMoreBackups;
    private TextBlock? AccessMessage;
    private TextBlock? BrowserFillUnavailable;
    private StackPanel? BrowserFillCard;
    private TextBlock? PairInTheExtension;
    /// <summary>
    /// BuildPairedDeviceRow's buttons take their commands from the DataContext of the nearest
    /// ItemsControl above the row. This list's data context therefore has to expose
    /// AskRemoveCommand, CancelRemoveCommand and RemoveCommand.
    /// </summary>
    private ItemsControl? PairingsList;
    private TextBlock? BrowserFillMessage;
    private StackPanel? BrowserHosts;
    private Expander? BrowserHostsDisclosure;
    private TextBlock? BrowserHostsUnavailable;
    private ItemsControl? BrowserHostsList;
    private TextBlock? BrowserHostsShared;
    private TextBlock? BrowserHostsMessage;
    private StackPanel? AccountSection;
    private TextBlock? AccountSignedIn;
    private Button? AccountSignOut;
    private Button? AccountSignOutEverywhere;
    private Button? AccountDelete;
    private Border? SignOutEverywhereForm;
    private Button? CancelSignOutEverywhere;
    private Button? ConfirmSignOutEverywhere;
    private Border? DeleteAccountForm;
    private Button? CancelDeleteAccount;
    private Button? ConfirmDeleteAccount;
    private Button? AccountSendSignInLink;
    private Button? AccountCancelSignIn;
    private Button? AccountSendSignInAgain;
    private TextBlock? AccountMessage;
    private Border? AccessSheet;
    private Border? AccessForm;
    /// <summary>
    /// CurrentPassword, AccessNewPassword and AccessConfirmPassword are the only fields of the
    /// app's own MaskedInput type, and the rest are stock Avalonia controls.
    /// </summary>
    private MaskedInput? CurrentPassword;
    private ComboBox? PasswordChange;
    private ComboBox? KeyfileChange;
    private ComboBox? HardwareKeyChange;
    private MaskedInput? AccessNewPassword;
    private MaskedInput? AccessConfirmPassword;
    private TextBlock? HardwareKeyWarning;
    private Button? ConfirmAccessChange;
    private Button? CloseAccessForm;
    private Button? ReviewAccessChange;
}
