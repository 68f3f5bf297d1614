namespace Qualelia.Core.Audit;

/// <summary>
/// The seal body: the vault, the number of preceding log lines, the chain head, its digest and the MAC.
/// </summary>
internal readonly record struct AuditSeal(
    string Vault,
    long PreviousLines,
    string Head,
    string Digest,
    string Mac);
