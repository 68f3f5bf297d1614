/*
 * Makes an agent's write, its last check and its audit record one step: inside the save the front
 * end runs, the change is applied to the vault as opened for writing, then the record is written,
 * and only a change whose record was written is kept. The outcome says how far it got.
 */
using Qualelia.Core.Agents;

namespace Qualelia.Core.Ownership;

/// <summary>A write that lands only together with its audit record.</summary>
public static class LoggedWrite
{
    /// <summary>How a logged write ended.</summary>
    /// <param name="Saved">What the save reported.</param>
    /// <param name="Recorded">Whether the audit record was written.</param>
    /// <param name="Late">Whether the change no longer applied to the vault as opened for writing.</param>
    /// <param name="Unrecorded">Whether the change applied but its record could not be written, so nothing was kept.</param>
    public sealed record Outcome(AgentSave Saved, bool Recorded, bool Late, bool Unrecorded)
    {
        /// <summary>The vault holds the change and the log its record.</summary>
        public bool Made => Recorded && Saved.Holds;
    }

    /// <summary>Runs <paramref name="apply"/> and then <paramref name="record"/> inside <paramref name="write"/>'s save.</summary>
    public static Outcome Run(Func<SessionLifetime, Func<Vault, bool>, AgentSave> write, SessionLifetime lifetime,
        Func<Vault, bool> apply, Func<bool> record)
    {
        ArgumentNullException.ThrowIfNull(write);
        var late = false;
        var recorded = false;
        var unrecorded = false;
        var saved = write(lifetime, vault =>
        {
            if (!apply(vault))
            {
                late = true;
                return false;
            }

            // A change with no record is dropped before the save keeps it.
            recorded = record();
            unrecorded = !recorded;
            return recorded;
        });
        return new Outcome(saved, recorded, late, unrecorded);
    }
}
