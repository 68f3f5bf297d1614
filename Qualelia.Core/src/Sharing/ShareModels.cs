/*
 * Immutable records describe a share's status, its sealed envelope with sender, and an open
 * receipt.
 */
using System;

namespace Qualelia.Core.Sharing;

public sealed record ShareStatus(
    bool Exists,
    int ViewsLeft,
    DateTimeOffset? ExpiresAt,
    string? Check = null)
{
    /// <summary>
    /// Init-only and outside the constructor, so it stays false unless an initializer sets it.
    /// </summary>
    public bool NeedsPassphrase { get; init; }

    public string? SharedBy { get; init; }

    /// <summary>Who opened it and when, as the server tells the sender only; empty otherwise.</summary>
    public IReadOnlyList<ShareOpenReceipt> Opens { get; init; } = [];
}

public sealed record ShareEnvelope(string Envelope, string? SharedBy);

public sealed record ShareOpenReceipt(DateTimeOffset At, string? By);
