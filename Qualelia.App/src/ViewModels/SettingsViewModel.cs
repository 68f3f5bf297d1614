/*
 * The settings screen: which leaf of SettingsSectionChoice shows, and the preferences the app shares
 * with the command line in app.toml through DesktopPreferences (idle lock, lock when minimized,
 * tray, the search chord and what it opens, transparency, theme, updates, how long the log is kept,
 * the expiry reminder) with the app's own update (App.Updates), the recent vaults to forget, the vault for agents and the command line, the
 * command's link and the shell hook's line, the export of an encrypted copy, the browsers and the account. Each change is written at once; the idle
 * timeout is applied to the open session as it is saved. Changing the vault's access is in
 * SettingsViewModel.Access.cs.
 */
using Avalonia;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Notifications;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Account;
using Qualelia.Core.Audit;
using Qualelia.Core.Browser;
using Qualelia.Core.Clients;
using Qualelia.Core.Ipc;
using Qualelia.Core.Linking;
using Qualelia.Core.Recent;
using Qualelia.Core.Settings;
using Qualelia.Core.Sharing;
using Qualelia.Infrastructure;

namespace Qualelia.App.ViewModels;

/// <summary>The settings screen's leaves and what they change.</summary>
internal sealed partial class SettingsViewModel : ObservableObject
{
    private readonly AppVaultSession _session;
    private readonly DesktopPreferences _preferences;
    private readonly IVaultFilePicker? _picker;
    private readonly ICliLink? _cli;
    private readonly ClipboardCountdown? _clipboard;

    /// <param name="authority">The open vault's authority, whose paired browsers the Browser leaf lists; none where the vault is not served.</param>
    internal SettingsViewModel(AppVaultSession session, DesktopPreferences preferences, IVaultFilePicker? picker = null,
        AppAuthority? authority = null, ClipboardCountdown? clipboard = null)
    {
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(preferences);
        _session = session;
        _preferences = preferences;
        _picker = picker;
        _clipboard = clipboard;
        _cli = CliLinkForThisProcess();
        BrowserFill = authority is null ? null : new BrowserFillViewModel(authority, UiThread.Post);
        var now = preferences.Current;
        Idle = IdleChoices.FirstOrDefault(choice => choice.Seconds == now.IdleTimeoutSeconds)
            ?? new IdleChoice(now.IdleTimeoutSeconds, string.Format(Strings.ValueMinutes, now.IdleTimeoutSeconds / 60));
        KeepLog = KeepLogChoices.FirstOrDefault(choice => choice.Days == now.KeepLogDays)
            ?? new LogKeepChoice(now.KeepLogDays, string.Format(Strings.ValueDays, now.KeepLogDays));
        ExpiryReminder = ExpiryReminderChoices.FirstOrDefault(choice => choice.Days == now.ExpiryReminderDays) ?? ExpiryReminderChoices[2];
        SearchShortcut = SearchShortcutChoices.FirstOrDefault(choice => choice.Text == now.SearchShortcut) ?? SearchShortcutChoices[0];
        SearchOpens = SearchOpensChoices.First(choice => choice.Opens == now.SearchOpens);
        Theme = now.Theme;
        ReadAgentVaults();
        ReadCliLink();
        _reading = false;
    }

    /// <summary>True while the constructor sets the pickers from the file, so nothing is written back.</summary>
    private bool _reading = true;

    /// <summary>The leaf showing.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SectionName), nameof(ShowsGeneral), nameof(ShowsThisVault),
        nameof(ShowsBrowser), nameof(ShowsAgents), nameof(ShowsAccount))]
    internal partial SettingsSectionChoice Section { get; set; } = SettingsSectionChoice.General;

    /// <summary>The leaf's name, as SettingsFrame takes it.</summary>
    internal string SectionName => Section.AutomationId["Section".Length..];

    internal bool ShowsGeneral => Section == SettingsSectionChoice.General;
    internal bool ShowsThisVault => Section == SettingsSectionChoice.ThisVault;
    internal bool ShowsBrowser => Section == SettingsSectionChoice.Browser;
    internal bool ShowsAgents => Section == SettingsSectionChoice.Agents;
    internal bool ShowsAccount => Section == SettingsSectionChoice.Account;

    // General

    internal IReadOnlyList<IdleChoice> IdleChoices { get; } =
    [
        new(60, Strings.OneMinute), new(300, string.Format(Strings.ValueMinutes, 5)),
        new(900, string.Format(Strings.ValueMinutes, 15)), new(1800, string.Format(Strings.ValueMinutes, 30)),
        new(3600, string.Format(Strings.ValueMinutes, 60)), new(14400, string.Format(Strings.ValueHours, 4)),
    ];

    /// <summary>How long the vault stays open untouched.</summary>
    [ObservableProperty]
    internal partial IdleChoice Idle { get; set; }

    partial void OnIdleChanged(IdleChoice value)
    {
        if (_reading) return;
        Save(settings => settings with { IdleTimeoutSeconds = value.Seconds });
        _session.IdleTimeout = AppVaultSession.Clamp(_preferences.IdleTimeout);
    }

    internal bool LockWhenMinimized
    {
        get => _preferences.LockWhenMinimized;
        set => Save(settings => settings with { LockWhenMinimized = value }, nameof(LockWhenMinimized));
    }

    internal bool StayInTray
    {
        get => _preferences.StaysInTray;
        set => Save(settings => settings with { StayInTray = value }, nameof(StayInTray));
    }

    internal IReadOnlyList<SearchShortcutChoice> SearchShortcutChoices { get; } =
    [
        new("Ctrl+Shift+Space", "Ctrl+Shift+Space"), new("Ctrl+Alt+K", "Ctrl+Alt+K"), new("Ctrl+Alt+Space", "Ctrl+Alt+Space"),
    ];

    /// <summary>The desktop chord that opens the search; it is claimed when the app next starts.</summary>
    [ObservableProperty]
    internal partial SearchShortcutChoice SearchShortcut { get; set; }

    partial void OnSearchShortcutChanged(SearchShortcutChoice value)
    {
        if (!_reading) Save(settings => settings with { SearchShortcut = value.Text });
    }

    internal IReadOnlyList<SearchOpensChoice> SearchOpensChoices { get; } =
    [
        new(Qualelia.Core.Settings.SearchOpens.QuickSearch, "Quick search"), new(Qualelia.Core.Settings.SearchOpens.Window, "The main window"),
    ];

    [ObservableProperty]
    internal partial SearchOpensChoice SearchOpens { get; set; }

    partial void OnSearchOpensChanged(SearchOpensChoice value)
    {
        if (!_reading) Save(settings => settings with { SearchOpens = value.Opens });
    }

    internal bool ReduceTransparency
    {
        get => _preferences.ReduceTransparency;
        set => Save(settings => settings with { ReduceTransparency = value }, nameof(ReduceTransparency));
    }

    internal IReadOnlyList<AppTheme> Themes { get; } = [AppTheme.System, AppTheme.Light, AppTheme.Dark];

    /// <summary>The look the app takes, applied at once.</summary>
    [ObservableProperty]
    internal partial AppTheme Theme { get; set; }

    partial void OnThemeChanged(AppTheme value)
    {
        if (Application.Current is { } app)
            app.RequestedThemeVariant = VariantOf(value);
        if (!_reading) Save(settings => settings with { Theme = value });
    }

    /// <summary>The variant the app takes for <paramref name="theme"/>, at its start and here: the system's is Default, and any other than Dark is Light.</summary>
    internal static ThemeVariant VariantOf(AppTheme theme) => theme switch
    {
        AppTheme.System => ThemeVariant.Default,
        AppTheme.Dark => ThemeVariant.Dark,
        _ => ThemeVariant.Light,
    };

    internal bool CheckForUpdates
    {
        get => _preferences.Current.CheckForUpdates;
        set => Save(settings => settings with { CheckForUpdates = value }, nameof(CheckForUpdates));
    }

    /// <summary>Checking for and installing updates, as the app runs them.</summary>
    internal AppUpdates? Updates => (Application.Current as App)?.Updates;

    internal IReadOnlyList<LogKeepChoice> KeepLogChoices { get; } =
    [
        new(7, Strings.N7Days), new(30, Strings.N30Days), new(90, Strings.N90Days), new(365, string.Format(Strings.ValueDays, 365)),
    ];

    /// <summary>How long the agent log is kept.</summary>
    [ObservableProperty]
    internal partial LogKeepChoice KeepLog { get; set; }

    partial void OnKeepLogChanged(LogKeepChoice value)
    {
        if (!_reading) Save(settings => settings with { KeepLogDays = value.Days });
    }

    internal IReadOnlyList<ExpiryReminderChoice> ExpiryReminderChoices { get; } =
    [
        new(0, Strings.ExpiryReminderOff), new(7, Strings.ExpiryReminderSevenDays),
        new(14, Strings.ExpiryReminderFourteenDays), new(30, Strings.ExpiryReminderThirtyDays),
    ];

    [ObservableProperty]
    internal partial ExpiryReminderChoice ExpiryReminder { get; set; }

    partial void OnExpiryReminderChanged(ExpiryReminderChoice value)
    {
        if (!_reading) Save(settings => settings with { ExpiryReminderDays = value.Days });
    }

    /// <summary>Writes one change to app.toml, and tells the binding of <paramref name="property"/>, a preference read from the file, that its value may have moved.</summary>
    /// <param name="property">The pass-through property changed; none for a choice that tells its own binding.</param>
    private void Save(Func<AppSettings, AppSettings> change, string? property = null)
    {
        _preferences.Update(change(_preferences.Current));
        if (property is not null)
            OnPropertyChanged(property);
    }

    // Recent vaults

    /// <summary>How many vaults the recent list holds.</summary>
    internal int RecentVaultsCount => RecentVaults.Load(QualeliaHome.RecentPath(_session.Home)).Count;

    [ObservableProperty]
    internal partial bool IsConfirmingForgetAll { get; private set; }

    [RelayCommand]
    private void AskForgetAll() => IsConfirmingForgetAll = true;

    [RelayCommand]
    private void CancelForgetAll() => IsConfirmingForgetAll = false;

    /// <summary>Forgets which vaults were opened here; the vaults themselves stay.</summary>
    [RelayCommand]
    private void ConfirmForgetAll()
    {
        RecentVaults.Save(QualeliaHome.RecentPath(_session.Home), []);
        IsConfirmingForgetAll = false;
        OnPropertyChanged(nameof(RecentVaultsCount));
    }

    // This vault

    /// <summary>The open vault's backups, in one line.</summary>
    internal string BackupsSummary => _session.Unlocked is { } vault
        ? $"{Strings.Backups}: {vault.ReadBackups().Count} — {vault.BackupFolder}"
        : string.Empty;

    [ObservableProperty]
    internal partial string? ExportMessage { get; private set; }

    /// <summary>Saves an encrypted copy of the vault file where the person chooses; it opens with the same key.</summary>
    [RelayCommand]
    private async Task Export()
    {
        if (_picker is null || _session.VaultPath is not { } path)
            return;
        var target = await _picker.PickNewVaultAsync(Path.GetFileNameWithoutExtension(path) + " copy.kdbx");
        if (target is null)
            return;
        try
        {
            File.Copy(path, target, true);
            ExportMessage = Path.GetFileName(target);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            ExportMessage = exception.Message;
        }
    }

    // Browser

    /// <summary>The browsers paired with the open vault, where it is served.</summary>
    internal BrowserFillViewModel? BrowserFill { get; }

    /// <summary>The browsers' host program, turned on and off per browser; read when the Browser leaf is first shown.</summary>
    internal BrowserHostsViewModel BrowserHosts => field ??= ReadBrowserHosts();

    private BrowserHostsViewModel ReadBrowserHosts()
    {
        Qualelia.Core.Browser.BrowserHosts? hosts = null;
        if (HostProgram.TryForTheApp(_cli, AppContext.BaseDirectory, McpAppImage.ForThisProcess()!,
                Environment.GetEnvironmentVariable("PATH"), out var program, out var error))
            hosts = new Qualelia.Core.Browser.BrowserHosts(HostPlaces.ForThisUser(), null, program);
        return new BrowserHostsViewModel(hosts!, error);
    }

    // Account

    /// <summary>The Qualelia account share links need, signed in at the share service; made when first shown.</summary>
    internal AccountViewModel Account => field ??= new AccountViewModel(
        new AccountSignIn(new AccountClient(ShareClient.CreateTransport()), new AccountStore(_session.Home), _session.Clock),
        _session.Clock, (Application.Current as App)?.Terms);

    // Agents: the vault they and the command line read

    internal IReadOnlyList<AgentVaultChoice> AgentVaults { get; private set; } = [];

    [ObservableProperty]
    internal partial AgentVaultChoice? AgentVault { get; set; }

    partial void OnAgentVaultChanged(AgentVaultChoice? value)
    {
        // Choose writes nothing when the vault is the one chosen already.
        if (!_reading && value is not null)
            ChosenVault.Choose(_session.Home, value.Path, onlyIfNone: false);
    }

    /// <summary>Makes the open vault the one agents and the command line read.</summary>
    [RelayCommand]
    private void UseThisVault()
    {
        if (_session.VaultPath is not { } path)
            return;
        ChosenVault.Choose(_session.Home, path, onlyIfNone: false);
        _reading = true;
        ReadAgentVaults();
        _reading = false;
    }

    private void ReadAgentVaults()
    {
        var chosen = ChosenVault.Read(_session.Home);
        var paths = new List<string>();
        foreach (var path in new[] { chosen, _session.VaultPath }
                     .Concat(RecentVaults.Load(QualeliaHome.RecentPath(_session.Home)).Select(recent => recent.Path)))
            if (path is not null && !paths.Any(held => ChosenVault.Same(held, path)))
                paths.Add(path);
        AgentVaults = [.. paths.Select(path => new AgentVaultChoice(path, Path.GetFileNameWithoutExtension(path)))];
        OnPropertyChanged(nameof(AgentVaults));
        AgentVault = AgentVaults.FirstOrDefault(choice => ChosenVault.Same(choice.Path, chosen));
    }

    // The command line's link

    /// <summary>Where the qualelia command stands.</summary>
    [ObservableProperty]
    internal partial string CliLinkLine { get; private set; } = string.Empty;

    [ObservableProperty]
    internal partial string? CliLinkNote { get; private set; }

    /// <summary>Whether another copy's qualelia holds the link, which Replace takes over.</summary>
    [ObservableProperty]
    internal partial bool OffersCliReplace { get; private set; }

    [ObservableProperty]
    internal partial bool CanLinkCli { get; private set; }

    [ObservableProperty]
    internal partial bool IsConfirmingCliReplace { get; private set; }

    [RelayCommand]
    private void LinkCli() => Linked(_cli?.Link());

    [RelayCommand]
    private void BeginReplaceCli() => IsConfirmingCliReplace = true;

    [RelayCommand]
    private void KeepCli()
    {
        IsConfirmingCliReplace = false;
        _cli?.KeepCurrent();
        ReadCliLink();
    }

    [RelayCommand]
    private void ConfirmReplaceCli()
    {
        IsConfirmingCliReplace = false;
        Linked(_cli?.Replace());
    }

    private void Linked(CliLinkResult? result)
    {
        ReadCliLink();
        // A link made where the shell does not look comes with its word, as a refusal or failure does.
        if (result is { Outcome: CliLinkOutcome.Refused or CliLinkOutcome.Failed } or { Reason: not null })
            CliLinkNote = result.Reason ?? result.Refusal?.ToString();
    }

    private void ReadCliLink()
    {
        var status = _cli?.Read();
        CliLinkLine = status?.State switch
        {
            null => "The qualelia command can be linked only from this app's own installation.",
            CliLinkState.ThisCopy => $"qualelia is linked at {_cli!.LinkPath}.",
            CliLinkState.OtherCopy => $"{_cli!.LinkPath} runs another copy of Qualelia{(status.Version is { } v ? $" ({v})" : string.Empty)}.",
            CliLinkState.Foreign => $"{_cli!.LinkPath} is another program, left as it is.",
            _ => "The qualelia command is not linked yet.",
        };
        CliLinkNote = null;
        CanLinkCli = status?.State == CliLinkState.Absent;
        OffersCliReplace = status?.State == CliLinkState.OtherCopy;
    }

    // The shell hook: the line for $SHELL and the startup file it goes into

    private readonly ShellKind _shell = ShellHookLine.Current(Environment.GetEnvironmentVariable("SHELL") ?? string.Empty, OperatingSystem.IsWindows());

    internal string ShellHook => ShellHookLine.For(_shell);

    internal string ShellHookNote => UseText.ShellHookNote(ShellHookLine.File(_shell));

    [RelayCommand]
    private Task CopyShellHook() => _clipboard?.CopyPlainAsync(ShellHook, Strings.ShellHook) ?? Task.CompletedTask;

    /// <summary>The link of this copy's command, where this copy has one to link.</summary>
    private static ICliLink? CliLinkForThisProcess()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!OperatingSystem.IsLinux() || string.IsNullOrEmpty(home) || !SemanticVersion.TryParse(CoreInfo.Version, out var version))
            return null;
        var target = CliLinks.TargetFor(home, AppContext.BaseDirectory,
            Environment.GetEnvironmentVariable("APPIMAGE"), Environment.GetEnvironmentVariable("APPDIR"));
        return target is null ? null : new LinuxCliLink(home, target, version, Environment.GetEnvironmentVariable("PATH"));
    }
}
