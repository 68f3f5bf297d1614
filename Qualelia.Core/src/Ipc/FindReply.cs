/*
 * The find reply: the items an agent's exposure reaches that match its search, with the projects
 * they belong to. No value crosses it.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>What a <see cref="FindRequest"/> found; <see cref="Complete"/> says whether the list was cut short.</summary>
public sealed record FindReply(bool VaultUnlocked, IReadOnlyList<FoundAccess> Found, string Reason, bool Complete)
{
    public string? Session { get; init; }
    public AuditMethod? Refusal { get; init; }
    public bool Recorded { get; init; }
    public IReadOnlyList<AccessProject> Projects { get; init; } = [];
}
