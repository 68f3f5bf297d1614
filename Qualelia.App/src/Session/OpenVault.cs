using Qualelia.Core;
using Qualelia.Core.Ownership;

namespace Qualelia.App.Session;

/// <summary>
///     A vault Qualelia has open - its session, the process's claim to it, and the watch on its file once one is armed.
/// </summary>
internal sealed record OpenVault(AppVaultSession Session, AppAuthority Authority, VaultFileWatch? Watch);
