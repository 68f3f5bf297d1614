/*
 * The endpoint a locked vault keeps open under its usual name, so that an agent or the command
 * line asking for it while it is locked is heard: every connection is answered by hanging up,
 * and counts as one knock. It listens until disposed; a name that cannot be served is reported
 * through unreachable instead of thrown.
 */
using Qualelia.Core;
using Qualelia.Core.Ownership;

namespace Qualelia.App.Session;

/// <summary>Hears requests for a locked vault and says so, one knock per connection.</summary>
internal sealed class LockedAppEndpoint : IDisposable
{
    /// <summary>The prefix on every vault's endpoint name.</summary>
    internal const string Prefix = "qualelia-";

    private readonly KnockListener _listener;

    private LockedAppEndpoint(KnockListener listener) => _listener = listener;

    /// <summary>The endpoint name a vault is asked for under.</summary>
    internal static string NameFor(VaultIdentity vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return Prefix + vault.Key;
    }

    /// <summary>Listens at <paramref name="name"/>, calling <paramref name="knocked"/> once for each request.</summary>
    internal static LockedAppEndpoint Listen(string name, Action knocked, Action<string> unreachable)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        ArgumentNullException.ThrowIfNull(knocked);
        ArgumentNullException.ThrowIfNull(unreachable);
        return new LockedAppEndpoint(new KnockListener(name, (_, _) =>
        {
            knocked();
            return Task.CompletedTask;
        }, unreachable));
    }

    public void Dispose() => _listener.Dispose();
}
