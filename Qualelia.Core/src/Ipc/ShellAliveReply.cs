namespace Qualelia.Core.Ipc;

/// <summary>
/// What the Alive RPC answers. Named as its own record rather than four out-parameters: a reply is something that gets sent, and something that gets sent is worth naming.
/// </summary>
public sealed record ShellAliveReply(bool Alive, string Reason);
