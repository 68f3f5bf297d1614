/*
 * The app's settings as one immutable record, kept in app.toml under the data home and shared
 * with the command line. TryLoad reads the file (a missing file reads as the defaults; a
 * malformed one fails with a message naming its line), Load falls back to the defaults, and Save
 * writes the whole file atomically. Keys the file does not hold keep their defaults.
 */
using System.Text;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Settings;

/// <summary>What app.toml holds.</summary>
public sealed record AppSettings
{
    private static readonly TomlLimits _limits = TomlLimits.Policy with { StringLength = 4096, LineLength = 4200 };
    private const string _accountTable = "account_vault";

    /// <summary>The vault the machine reads, or <c>null</c> when none is chosen.</summary>
    public string? Vault { get; init; }

    /// <summary>The vaults held by the local account, newest first.</summary>
    public IReadOnlyList<string> AccountVaults { get; init; } = [];

    /// <summary>The version of the terms agreed to, or <c>null</c>.</summary>
    public string? TermsAgreed { get; init; }

    /// <summary>How long the agent log is kept; a year unless set.</summary>
    public int KeepLogDays { get; init; } = 365;

    /// <summary>Whether crash reports are sent; <c>null</c> while never answered.</summary>
    public bool? SendCrashReports { get; init; }

    public bool CheckForUpdates { get; init; } = true;

    /// <summary>Whether closing the window keeps the app in the tray; <c>null</c> takes the platform's default.</summary>
    public bool? StayInTray { get; init; }

    public bool ReduceTransparency { get; init; }

    public bool LockWhenMinimized { get; init; }

    public int IdleTimeoutSeconds { get; init; } = 900;

    /// <summary>The look the app takes; the system's unless set.</summary>
    public AppTheme Theme { get; init; }

    /// <summary>The desktop chord that opens the search, or <c>null</c> for the default one.</summary>
    public string? SearchShortcut { get; init; }

    /// <summary>What the chord opens.</summary>
    public SearchOpens SearchOpens { get; init; }

    /// <summary>How many days before an item expires it is brought up; 0 turns the reminder off.</summary>
    public int ExpiryReminderDays { get; init; } = 14;

    /// <summary>The window's last place, or <c>null</c> before it was ever kept.</summary>
    public WindowLayout? Window { get; init; }

    /// <summary>Whether <paramref name="path"/> can be written to the file and read back unchanged.</summary>
    public static bool CanRecord(string path) =>
        new TomlWriter(_limits).CanWrite("vault", path) && !path.Any(char.IsControl);

    /// <summary>The settings, or the defaults when the file is missing or cannot be read.</summary>
    public static AppSettings Load(string path) =>
        TryLoad(path, out var settings) ? settings : new AppSettings();

    public static bool TryLoad(string path, out AppSettings settings) =>
        TryLoad(path, out settings, out _);

    /// <summary>Reads the file; a missing file gives the defaults and <see langword="true"/>.</summary>
    public static bool TryLoad(string path, out AppSettings settings, out string problem)
    {
        settings = new AppSettings();
        if (!Toml.TryReadFile(path, _limits, out var document, out problem))
            return false;
        if (document is null)
            return true;

        var read = settings;
        var accounts = new List<string>();
        foreach (var table in document.Tables)
        {
            if (table.Name == _accountTable)
            {
                if (!table.TryGet("path", out var held) || held.Value.Kind != TomlValueKind.Text)
                    return Fail($"line {table.Line}: [[{_accountTable}]] holds one path", out problem);
                accounts.Add(held.Value.Text);
                continue;
            }
            if (table.Name.Length != 0)
                continue;
            string? bounds = null, mode = null, zoom = null, sorts = null, widths = null;
            bool sidebarHidden = false;
            foreach (var pair in table.Pairs)
            {
                var value = pair.Value;
                bool ok = pair.Key switch
                {
                    "vault" => Text(value, v => read = read with { Vault = v }),
                    "terms_agreed" => Text(value, v => read = read with { TermsAgreed = v }),
                    "keep_log_days" => Number(value, v => read = read with { KeepLogDays = v }),
                    "idle_timeout_seconds" => Number(value, v => read = read with { IdleTimeoutSeconds = v }),
                    "send_crash_reports" => Flag(value, v => read = read with { SendCrashReports = v }),
                    "check_for_updates" => Flag(value, v => read = read with { CheckForUpdates = v }),
                    "stay_in_tray" => Flag(value, v => read = read with { StayInTray = v }),
                    "reduce_transparency" => Flag(value, v => read = read with { ReduceTransparency = v }),
                    "lock_when_minimized" => Flag(value, v => read = read with { LockWhenMinimized = v }),
                    "theme" => Text(value, v => read = read with { Theme = Enum.TryParse<AppTheme>(v, true, out var t) ? t : AppTheme.System }),
                    "search_shortcut" => Text(value, v => read = read with { SearchShortcut = v }),
                    "search_opens" => Text(value, v => read = read with { SearchOpens = Enum.TryParse<SearchOpens>(v, true, out var o) ? o : SearchOpens.QuickSearch }),
                    "expiry_reminder_days" => Number(value, v => read = read with { ExpiryReminderDays = v }),
                    "window_bounds" => Text(value, v => bounds = v),
                    "window_mode" => Text(value, v => mode = v),
                    "window_zoom" => Text(value, v => zoom = v),
                    "window_sidebar_hidden" => Flag(value, v => sidebarHidden = v),
                    "table_sorts" => Text(value, v => sorts = v),
                    "table_widths" => Text(value, v => widths = v),
                    // A key written by a later version is kept out of the way rather than refused.
                    _ => true,
                };
                if (!ok)
                    return Fail($"line {pair.Line}: {pair.Key} has a value of the wrong kind", out problem);
            }
            if (bounds is not null)
                read = read with { Window = WindowLayout.Read(bounds, mode, sidebarHidden, zoom, sorts, widths) };
        }
        settings = read with { AccountVaults = accounts };
        return true;
    }

    /// <summary>Writes <paramref name="settings"/> over the file; <see langword="false"/> when it cannot be written.</summary>
    public static bool Save(string path, AppSettings settings)
    {
        var writer = new TomlWriter(_limits).Comment(" Qualelia's settings, shared by the app and the qualelia command.");
        if (settings.Vault is { } vault) writer.Text("vault", vault);
        if (settings.TermsAgreed is { } terms) writer.Text("terms_agreed", terms);
        writer.Number("keep_log_days", settings.KeepLogDays)
            .Number("idle_timeout_seconds", settings.IdleTimeoutSeconds)
            .Boolean("check_for_updates", settings.CheckForUpdates)
            .Boolean("reduce_transparency", settings.ReduceTransparency)
            .Boolean("lock_when_minimized", settings.LockWhenMinimized)
            .Text("theme", settings.Theme.ToString().ToLowerInvariant())
            .Text("search_opens", settings.SearchOpens.ToString().ToLowerInvariant())
            .Number("expiry_reminder_days", settings.ExpiryReminderDays);
        if (settings.SearchShortcut is { } shortcut) writer.Text("search_shortcut", shortcut);
        if (settings.SendCrashReports is { } send) writer.Boolean("send_crash_reports", send);
        if (settings.StayInTray is { } tray) writer.Boolean("stay_in_tray", tray);
        if (settings.Window is { } window)
        {
            writer.Text("window_bounds", window.BoundsText).Text("window_mode", window.ModeText)
                .Text("window_zoom", window.ZoomText).Boolean("window_sidebar_hidden", window.SidebarHidden);
            if (window.TableSorts is { } sorts) writer.Text("table_sorts", sorts);
            if (window.TableWidths is { } widths) writer.Text("table_widths", widths);
        }
        foreach (var held in settings.AccountVaults)
            writer.BlankLine().Table(_accountTable).Text("path", held);
        try
        {
            HomeFiles.Replace(path, Encoding.UTF8.GetBytes(writer.ToString()));
            return true;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    private static bool Text(TomlValue value, Action<string> set)
    {
        if (value.Kind != TomlValueKind.Text) return false;
        set(value.Text);
        return true;
    }

    private static bool Number(TomlValue value, Action<int> set)
    {
        if (value.Kind != TomlValueKind.Number || value.Number is < 0 or > int.MaxValue) return false;
        set((int)value.Number);
        return true;
    }

    private static bool Flag(TomlValue value, Action<bool> set)
    {
        if (value.Kind != TomlValueKind.Boolean) return false;
        set(value.Number != 0);
        return true;
    }

    private static bool Fail(string message, out string problem)
    {
        problem = message;
        return false;
    }
}
