namespace Qualelia.Core.Health;

/// <summary>
/// One finding of a health check, with where it applies and how to fix it.
/// </summary>
public sealed record HealthFinding(HealthArea Area, string Subject, HealthStatus Status, string Says) {
    /// <summary>The file or setting, where there is one.</summary>
    public string? Where { init; get; }

    /// <summary>The command to run, where one would help.</summary>
    public string? Fix { init; get; }
}
