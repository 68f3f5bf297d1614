namespace Qualelia.Core.Agents;

/// <summary>
/// How saving a set of agent rules in the vault came out, with the reason where it failed.
/// </summary>
public sealed record AgentSave(AgentSaveOutcome Outcome, string Reason)
{
    /// <summary>The set went into the vault.</summary>
    public static AgentSave Saved { get; } = new(AgentSaveOutcome.Saved, string.Empty);

    /// <summary>The vault already held exactly this, so nothing was written.</summary>
    public static AgentSave Unchanged { get; } = new(AgentSaveOutcome.Unchanged, string.Empty);

    /// <summary>Whether the vault now holds what was saved.</summary>
    public bool Holds => Outcome is AgentSaveOutcome.Saved or AgentSaveOutcome.Unchanged;
}
