namespace Qualelia.Core.Activity;

/// <summary>A running agent's read of an entry this run: how it got here (the <see cref="EntryUse" />), who RECEIVED it (the <see cref="ClientAccess" /> markers per
/// app client), and whether it is still <b>Waiting</b>.</summary>
public sealed record EntryAgentAccess(EntryUse Use, IReadOnlyList<ClientAccess> Clients, bool Waiting);
