using Qualelia.Core.Audit;

namespace Qualelia.Core.Settings;

/// <summary>
/// How long the log is kept, as the settings file records it.
/// </summary>
public static class LogRetention
{
    /// <summary>The days the log is kept, zero when the settings cannot be read.</summary>
    public static int KeptDays(string home) =>
        AppSettings.TryLoad(QualeliaHome.SettingsPath(home), out var settings) ? settings.KeepLogDays : 0;
}
