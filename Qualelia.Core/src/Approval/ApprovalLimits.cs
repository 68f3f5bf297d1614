/*
 * Sets the default and bounding time limits for approval prompts and denial cooldowns, and turns a
 * count of seconds into readable text. Instances are immutable records, so other limits come from
 * a with-expression on Default.
 */
using System.Globalization;

namespace Qualelia.Core.Approval;

/// <summary>The approval window defaults and presentation helpers.</summary>
public sealed record ApprovalLimits
{
    /// <summary>
    /// The default of 45 lies between the 5 and 55 second bounds.
    /// </summary>
    public const int DefaultWindowSeconds = 45;
    public const int MinimumWindowSeconds = 5;
    public const int MaximumWindowSeconds = 55;
    public const int DefaultCooldownSeconds = 60;
    public const int MaximumWaiting = 3;

    /// <summary>How long each waiting request stays actionable before it times out.</summary>
    public TimeSpan Window { get; init; } = TimeSpan.FromSeconds(DefaultWindowSeconds);

    /// <summary>How long a denial holds back an identical request before another prompt is allowed.</summary>
    public TimeSpan DenialCooldown { get; init; } = TimeSpan.FromSeconds(DefaultCooldownSeconds);

    public static ApprovalLimits Default { get; } = new();

    /// <summary>Renders a window length for display, for example "1 minute" or "45 seconds".</summary>
    public static string Describe(int seconds)
    {
        // Larger units are tried first, so 3600 gives "1 hour" and not "60 minutes", 120 gives "2
        // minutes", and 90, zero and negatives fall through to seconds.
        if (seconds > 0 && seconds % 3600 == 0) return Plural(seconds / 3600, "hour");
        if (seconds > 0 && seconds % 60 == 0) return Plural(seconds / 60, "minute");
        return Plural(seconds, "second");
    }

    /// <summary>
    /// Invariant culture keeps the digits the same in every locale.
    /// </summary>
    private static string Plural(int count, string unit)
        => string.Create(CultureInfo.InvariantCulture, $"{count} {unit}{(count == 1 ? string.Empty : "s")}");
}
