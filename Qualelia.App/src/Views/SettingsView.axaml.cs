/*
 * Loads the settings layout into this view, then looks up each named control and stores it in its
 * field.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class SettingsView : UserControl
{
    /// <summary>
    /// With loadXaml false, nothing is loaded, so the lookups find only controls already in the
    /// view.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        AgentVault = this.FindControl<ComboBox>("AgentVault");
        CliLinkLine = this.FindControl<TextBlock>("CliLinkLine");
        CliLinkNote = this.FindControl<TextBlock>("CliLinkNote");
        LinkCli = this.FindControl<Button>("LinkCli");
        ReplaceCli = this.FindControl<Button>("ReplaceCli");
        ShellHookLine = this.FindControl<TextBlock>("ShellHookLine");
        ShellHookNote = this.FindControl<TextBlock>("ShellHookNote");
        CopyShellHook = this.FindControl<Button>("CopyShellHook");
        LinkCliForShellHook = this.FindControl<Button>("LinkCliForShellHook");
        CliReplaceForm = this.FindControl<Border>("CliReplaceForm");
        KeepCli = this.FindControl<Button>("KeepCli");
        ConfirmReplaceCli = this.FindControl<Button>("ConfirmReplaceCli");
        LockAfter = this.FindControl<ComboBox>("LockAfter");
        LockWhenMinimized = this.FindControl<ToggleSwitch>("LockWhenMinimized");
        StayInTray = this.FindControl<ToggleSwitch>("StayInTray");
        OpenAtLogin = this.FindControl<ToggleSwitch>("OpenAtLogin");
        SearchShortcutNote = this.FindControl<TextBlock>("SearchShortcutNote");
        SearchShortcut = this.FindControl<ComboBox>("SearchShortcut");
        SearchOpens = this.FindControl<ComboBox>("SearchOpens");
        ReduceTransparency = this.FindControl<ToggleSwitch>("ReduceTransparency");
        ThemeChoice = this.FindControl<ListBox>("ThemeChoice");
        CheckForUpdates = this.FindControl<ToggleSwitch>("CheckForUpdates");
        UpdateStatus = this.FindControl<TextBlock>("UpdateStatus");
        UpdateNotes = this.FindControl<TextBlock>("UpdateNotes");
        UpdateProgress = this.FindControl<ProgressBar>("UpdateProgress");
        CheckForUpdatesNow = this.FindControl<Button>("CheckForUpdatesNow");
        UpdateNow = this.FindControl<Button>("UpdateNow");
        KeepLog = this.FindControl<ComboBox>("KeepLog");
        ExpiryReminder = this.FindControl<ComboBox>("ExpiryReminder");
        RecentVaultsCount = this.FindControl<TextBlock>("RecentVaultsCount");
        AskForgetAll = this.FindControl<Button>("AskForgetAll");
        ForgetAllForm = this.FindControl<Border>("ForgetAllForm");
        CancelForgetAll = this.FindControl<Button>("CancelForgetAll");
        ConfirmForgetAll = this.FindControl<Button>("ConfirmForgetAll");
        SettingsVault = this.FindControl<ComboBox>("SettingsVault");
        AccessFactors = this.FindControl<TextBlock>("AccessFactors");
        OpenAccessForm = this.FindControl<Button>("OpenAccessForm");
        BackupsSummary = this.FindControl<TextBlock>("BackupsSummary");
        LearnMoreBackups = this.FindControl<Button>("LearnMoreBackups");
        AccessMessage = this.FindControl<TextBlock>("AccessMessage");
        BrowserFillUnavailable = this.FindControl<TextBlock>("BrowserFillUnavailable");
        BrowserFillCard = this.FindControl<StackPanel>("BrowserFillCard");
        PairInTheExtension = this.FindControl<TextBlock>("PairInTheExtension");
        PairingsList = this.FindControl<ItemsControl>("PairingsList");
        BrowserFillMessage = this.FindControl<TextBlock>("BrowserFillMessage");
        BrowserHosts = this.FindControl<StackPanel>("BrowserHosts");
        BrowserHostsDisclosure = this.FindControl<Expander>("BrowserHostsDisclosure");
        BrowserHostsUnavailable = this.FindControl<TextBlock>("BrowserHostsUnavailable");
        BrowserHostsList = this.FindControl<ItemsControl>("BrowserHostsList");
        BrowserHostsShared = this.FindControl<TextBlock>("BrowserHostsShared");
        BrowserHostsMessage = this.FindControl<TextBlock>("BrowserHostsMessage");
        AccountSection = this.FindControl<StackPanel>("AccountSection");
        AccountSignedIn = this.FindControl<TextBlock>("AccountSignedIn");
        AccountSignOut = this.FindControl<Button>("AccountSignOut");
        AccountSignOutEverywhere = this.FindControl<Button>("AccountSignOutEverywhere");
        AccountDelete = this.FindControl<Button>("AccountDelete");
        SignOutEverywhereForm = this.FindControl<Border>("SignOutEverywhereForm");
        CancelSignOutEverywhere = this.FindControl<Button>("CancelSignOutEverywhere");
        ConfirmSignOutEverywhere = this.FindControl<Button>("ConfirmSignOutEverywhere");
        DeleteAccountForm = this.FindControl<Border>("DeleteAccountForm");
        CancelDeleteAccount = this.FindControl<Button>("CancelDeleteAccount");
        ConfirmDeleteAccount = this.FindControl<Button>("ConfirmDeleteAccount");
        AccountSendSignInLink = this.FindControl<Button>("AccountSendSignInLink");
        AccountCancelSignIn = this.FindControl<Button>("AccountCancelSignIn");
        AccountSendSignInAgain = this.FindControl<Button>("AccountSendSignInAgain");
        AccountMessage = this.FindControl<TextBlock>("AccountMessage");
        AccessSheet = this.FindControl<Border>("AccessSheet");
        AccessForm = this.FindControl<Border>("AccessForm");
        CurrentPassword = this.FindControl<MaskedInput>("CurrentPassword");
        PasswordChange = this.FindControl<ComboBox>("PasswordChange");
        KeyfileChange = this.FindControl<ComboBox>("KeyfileChange");
        HardwareKeyChange = this.FindControl<ComboBox>("HardwareKeyChange");
        AccessNewPassword = this.FindControl<MaskedInput>("AccessNewPassword");
        AccessConfirmPassword = this.FindControl<MaskedInput>("AccessConfirmPassword");
        HardwareKeyWarning = this.FindControl<TextBlock>("HardwareKeyWarning");
        ConfirmAccessChange = this.FindControl<Button>("ConfirmAccessChange");
        CloseAccessForm = this.FindControl<Button>("CloseAccessForm");
        ReviewAccessChange = this.FindControl<Button>("ReviewAccessChange");
    }
}
