using System.Runtime.InteropServices;

namespace Qualelia.Core.Ipc;

/// <summary>The audit token macOS hands for the process at the other end of a socket (LOCAL_PEERTOKEN): eight words.</summary>
[StructLayout(LayoutKind.Sequential)]
public readonly record struct MacAuditToken(uint W0, uint W1, uint W2, uint W3, uint W4, uint W5, uint W6, uint W7);
