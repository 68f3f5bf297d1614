namespace Qualelia.Core.Audit;

/// <summary>The constants that bound retention; named so they are not magic numbers scattered across the fold.</summary>
public static class AuditRetention
{
    /// <summary>Records younger than this are never folded into a summary, whatever their number.</summary>
    public const int FoldAfterDays = 30;

    /// <summary>The shortest retention a vault can set.</summary>
    public const int MinimumDays = 30;

    /// <summary>What the audit log is worth by default.</summary>
    public const int DefaultDays = 365;

    /// <summary>Retention with no end.</summary>
    public const int Forever = 0;

    /// <summary>
    /// What retention a saved value actually means: values below the floor saturate to it, and <see cref="Forever"/> stays itself.
    /// </summary>
    public static int Clamp(int days) => days == Forever ? days : Math.Max(days, MinimumDays);
}
