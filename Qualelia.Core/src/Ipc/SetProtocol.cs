/*
 * Defines a batch update request for entry fields, the per-field values, and the reply the agent
 * returns. A SetRequest lists SetItems with a reason and the field names the caller declares
 * writable. The reply reports an audit decision and the resulting SetField values. SetField and
 * SetReply override ToString, so logging either never prints a field Value.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>One requested update. Entry names an existing entry; the field is a known recipe field, Username, or a secret.</summary>
public sealed record SetItem(string Entry, string Field);

/// <summary>
/// One batch of entry updates, serialized in order.
/// </summary>
public sealed record SetRequest
{
    public required IReadOnlyList<SetItem> Items { get; init; }
    public required string Reason { get; init; }
    /// <summary>
    /// Field names the caller declares writable.
    /// </summary>
    public required IReadOnlyList<string> Exposure { get; init; }
    /// <summary>
    /// Client identity fields fall back to placeholder text when the caller omits them, while Vault
    /// and Session default to empty rather than null.
    /// </summary>
    public string ClientName { get; init; } = "unknown";
    public string ClientVersion { get; init; } = "0";
    public string ClientLabel { get; init; } = "unlabeled";
    public string Vault { get; init; } = string.Empty;
    public string Session { get; init; } = string.Empty;
}

/// <summary>One field of an entry update.</summary>
public sealed record SetField
{
    public required string Entry { get; init; }
    public required string Field { get; init; }
    public required string Value { get; init; }
    public int CodeSeconds { get; init; }

    /// <summary>
    /// Internal, and left out of the redacted ToString.
    /// </summary>
    internal string? Item { get; init; }

    /// <summary>Redacted describe so a record cannot leak the value.</summary>
    public override string ToString() => $"SetField {{ Entry = {Entry}, Field = {Field}, Value = <redacted> }}";
}

/// <summary>The outcome of one SET request.</summary>
public sealed record SetReply
{
    public required AuditDecision Decision { get; init; }
    public required AuditMethod Method { get; init; }
    public required string Reason { get; init; }
    /// <summary>
    /// Defaults to an empty list, so Fields.Count in ToString gives 0 rather than throwing when no
    /// fields are set.
    /// </summary>
    public IReadOnlyList<SetField> Fields { get; init; } = Array.Empty<SetField>();

    internal IReadOnlyList<string> Entries { get; init; } = Array.Empty<string>();
    public string Session { get; init; } = string.Empty;
    public bool Recorded { get; init; }

    /// <summary>Redacted describe so a record cannot leak the value.</summary>
    public override string ToString() => $"SetReply {{ Decision = {Decision}, Method = {Method}, Fields = {Fields.Count} }}";
}
