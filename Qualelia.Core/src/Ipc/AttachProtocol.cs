/*
 * Defines the messages exchanged over the vault's local IPC. A client sends an AttachRequest and
 * gets back an AttachReply that holds either a session or a refusal with a reason. The session
 * then rides on NamesRequest or FindRequest, together with a client label and the exposure list,
 * to ask for entry labels or for site matches. NamesReply may hand a session back for the next
 * question on the same connection. FindRequest also packs its filter fields into an AccessQuery
 * for the vault to judge. No record here has a field for a secret value, so none can be requested
 * or returned.
 */
namespace Qualelia.Core.Ipc;

using Qualelia.Core.Audit;

/// <summary>
/// The second round trip a native messaging host makes after it dials the vault server: the
/// identity it earns from the OS process table rather than from the JSON a browser wrote,
/// and, once the user has checked that identity against the record, the session an
/// exposure decision lives in.
///
/// <para>Two requests and two replies, deliberately not one that carries both answers at once:
/// the vault only speaks once the user has put the doors the connecting client can reach on
/// first.</para>
///
/// <para><c>Client</c> rides the request as the browser words it, and the <em>user</em> is the
/// thing being shown here: looking a browser up in the process table and finding it there says
/// it is the browser that launched the host — a
/// malicious extension runs inside the browser to which its unforgeable request id belongs. What
/// the user is shown is what the record holds, and the two are put side by side so a mismatch is
/// a fact rather than a judgement.</para>
/// </summary>
public sealed record AttachRequest(string Vault)
{
    /// <summary>The name this client presents — <see cref="AttachClient.Label"/>'s keystone.</summary>
    public AttachClient? Client { get; init; }

    /// <summary>
    /// The doors the endpoint the caller is sitting at may open (<see cref="Policy.Caller"/>)
    /// — the only thing on the table that must not be forgeable from a process the
    /// user never chose to attach.
    /// </summary>
    public IReadOnlyList<string>? Exposure { get; init; }

    /// <summary>The executable name called browser evidence — retained, not believed.</summary>
    public string? Browser { get; init; }
}

/// <summary>
/// The vault's answer to <see cref="AttachRequest"/> and, read back after the name check, to
/// <see cref="Confirmation"/>.
///
/// <para>A confirmation can be refused in two places, and they are not the same refusal.
/// <em>Rejected</em> is the user declining a <em>name</em>: nothing has been recorded, nothing can
/// have been opened, and the pairing prompt stays in reach — the prompt offered a choice between
/// this name and the other one and nothing more. <c>Refusal</c> set instead means the
/// record itself would not hold this attach, and says why: an attach refused is an event recorded,
/// same as an exposure decision.</para>
/// </summary>
public sealed record AttachReply(string? Session, AuditMethod? Refusal = null, string Reason = "")
{
    /// <summary>An attached client, carrying the session it is to present from here on.</summary>
    public static AttachReply To(string session) => new(session);

    /// <summary>An attach the vault would not record.</summary>
    public static AttachReply Refused(AuditMethod method, string reason) =>
        new(Session: null, Refusal: method, reason);

    /// <summary>
    /// True only when the session is non-null and non-empty and no refusal is set. To("s1") gives
    /// true, and Refused(method, reason) gives false because its session is null. To("") also gives
    /// false. A reply built directly with both a session and a refusal gives false too, because the
    /// refusal check overrides the session.
    /// </summary>
    public bool Attached => Session is { Length: > 0 } && !Refusal.HasValue;

    /// <summary>
    /// What the vault being spoken to moments ago is, the client syncing from it can therefore
    /// report as proved by this connection rather than as a claim read back from the file on
    /// disk — which it can no longer be sure is the file that is open. Legacy vaults keep the
    /// reply clean so older hosts still see a refusal they recognise; the row itself says the
    /// vault predates the proof.
    /// </summary>
    public string? OwnerVersion { get; init; }
    /// <summary>
    /// Like OwnerVersion, neither To nor Refused sets this. It stays null unless the reply is built
    /// with an object initializer or changed with a with expression. A reader therefore has to
    /// handle null on both properties, even on a reply where Attached is true.
    /// </summary>
    public string? DatabaseHash { get; init; }
}

/// <summary>
/// The controlled-work request: the tool asks for the entries that may be answered
/// and for nothing else. Naming a value never reaches this — there is no such field — and the
/// host derives <c>ClientLabel</c> from the attested session exactly as the conversation does.
/// </summary>
public sealed record NamesRequest(IReadOnlyList<string> Exposure)
{
    /// <summary>
    /// Because this property is required, every construction must set it; the positional
    /// constructor only takes the exposure list. As a result, a NamesRequest cannot exist without a
    /// label, even though the exposure list is the only constructor argument.
    /// </summary>
    public required string ClientLabel { get; init; }
    /// <summary>
    /// Defaults to an empty string rather than null, so code that reads a request which never set
    /// it gets a string it can test by length without a null check.
    /// </summary>
    public string Vault { get; init; } = string.Empty;
    /// <summary>
    /// Empty by default rather than null, so an unset session can be detected with the same
    /// non-empty test that Attached applies to a reply's session.
    /// </summary>
    public string Session { get; init; } = string.Empty;
}

/// <summary>
/// Entry names, usernames, URLs and kinds — every label the attended client's exposure admits,
/// names sorted, nothing else: no secret, no notes, no per-entry status. <c>Complete</c>
/// is whether expired keys were included, and <c>Session</c> rides back whenever a new
/// one was attested so the next question on the same connection says <c>vaultSession</c>.
/// </summary>
public sealed record NamesReply(
    bool VaultUnlocked,
    IReadOnlyList<ListedEntry> Names,
    string Reason,
    bool Complete)
{
    /// <summary>
    /// The session now answering for this connection: carried on a search that ran and
    /// on one the caller may issue on its own next time round, whether the vault came from
    /// <c>vaultSession</c> on that request or a just-confirmed attach.
    /// </summary>
    public string? Session { get; init; }

    /// <summary>What the caller's exposure decision refused, set alone for a search that ran into one.</summary>
    public AuditMethod? Refusal { get; init; }

    /// <summary>One <see cref="AuditMethod.FindKeys"/> row per party per hour.</summary>
    public bool Recorded { get; init; }
}

/// <summary>
/// <para>The tool's question: entries the attended client's exposure may use that
/// plausibly match a site. It carries text, never a secret value.</para>
///
/// <para>There is no way to name what it may answer about: the label is derived from the session
/// exactly as the rest of the IPC does, so one process can neither ask under another's name nor
/// search another vault's entries.</para>
/// </summary>
public sealed record FindRequest(
    IReadOnlyList<string> Exposure,
    string? Text,
    string? Host,
    ItemKind? Kind,
    string? RelatedTo)
{
    /// <summary>
    /// Required for the same reason as on NamesRequest: the positional parameters cover only
    /// exposure and the search filters. Without this, a FindRequest could be created with no label
    /// at all, and the compiler rejects any construction that leaves it out.
    /// </summary>
    public required string ClientLabel { get; init; }

    /// <summary>
    /// Defaults to empty rather than null, so a request that never named a vault still hands a
    /// non-null string to whatever reads it.
    /// </summary>
    public string Vault { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to empty, matching NamesRequest. That way both tool requests treat an absent
    /// session the same way: as a zero-length string, never as a null.
    /// </summary>
    public string Session { get; init; } = string.Empty;

    /// <summary>
    /// The scope selected on exposure — the project's <em>name</em>, folded the same way the exposed
    /// name is folded into the session's <c>scopes</c> array. A wire field rather than a flag
    /// because whether tokens are in scope at all is already the client host's business:
    /// the VAULT decides here whether the named entries were written by that project or by one that
    /// took the label.
    /// </summary>
    public string? Project { get; init; }

    /// <summary>The fields the vault may judge, with no name attached to prove it was asked for.</summary>
    public AccessQuery Query => new() { Text = Text, Host = Host, Kind = Kind, RelatedTo = RelatedTo, Project = Project };
}
