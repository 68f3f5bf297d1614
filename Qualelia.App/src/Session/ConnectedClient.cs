/*
 * One client attached to a vault's endpoint now: the connection it came on and what it said it is.
 */
using Qualelia.Core.Ipc;

namespace Qualelia.App.Session;

/// <summary>A client attached to the vault's endpoint.</summary>
internal sealed record ConnectedClient(string Connection, AttachClient? Client);
