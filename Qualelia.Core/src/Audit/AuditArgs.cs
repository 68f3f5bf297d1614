/*
 * Builds the argument part of an audit record, with one factory for each kind of request. ForFind
 * keeps only a cleaned copy of the query. ForRun and ForCredentialRequest keep a sanitized group
 * or entry path with its address kind. They also keep the stated reason three ways: a
 * prose-cleaned excerpt of up to 200 characters, its exact length, and the SHA-256 of its UTF-8
 * bytes. Every member is an optional init property, so each factory fills only its own members and
 * leaves the rest null.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Qualelia.Core.Audit;

/// <summary>
/// The method arguments a record carries, and the few places that know how each method's arguments are sanitized and
/// excerpted, so the callers cannot each invent their own.
/// </summary>
/// <remarks>
/// A dedicated type rather than a growing overload list is the design as much as the tidiness: a
/// new argument is a new <c>init</c> member here, and the records below need no change at all —
/// where positional overloads with shifting parameter positions are filled by hand at every
/// call site, named fields do not silently read the wrong value. The nested records
/// serialize as ordinary camelCase JSON objects with no enumerated vocabulary to name.
/// </remarks>
public sealed record AuditArgs
{
    /// <summary>The reason's prefix is recorded for context; its length and digest remain the charge.</summary>
    public const int ReasonExcerptLength = 200;

    /// <summary>An entry reference's display length — a name or path, never a view handle, so the longer generated limit does not apply.</summary>
    public const int EntryLength = 128;

    /// <summary>
    /// One shared instance with every member null, for records whose method carried no arguments.
    /// </summary>
    public static AuditArgs None { get; } = new();

    /// <summary>The sanitized entry address or group path the request named.</summary>
    public string? Entry { get; init; }
    /// <summary>
    /// Set only together with Entry. ForRun always uses Path, while ForCredentialRequest classifies
    /// the raw entry text.
    /// </summary>
    public EntryAddressKind? EntryKind { get; init; }
    public string? Item { get; init; }
    public string? Field { get; init; }
    /// <summary>
    /// These three are filled together by ForRun and ForCredentialRequest and left null by ForFind.
    /// The length and digest come from the raw reason, not from the excerpt.
    /// </summary>
    public string? ReasonExcerpt { get; init; }
    public int? ReasonLength { get; init; }
    public string? ReasonSha256 { get; init; }
    /// <summary>
    /// Filled only by ForFind.
    /// </summary>
    public AuditQuery? Query { get; init; }
    public AuditSet? Set { get; init; }

    /// <summary>
    /// The query a find request carried. Every part stays, cleaned the same way as anything else
    /// an agent sent; only the caller's words are recorded, never a matched result's name.
    /// </summary>
    /// <param name="query">The typed retrieval options the agent sent, rebound through the one sanitizer.</param>
    /// <returns>An event carrying the cleaned text, host, kind, relation and project — the questioner's own words, never a result's name.</returns>
    /// <remarks>
    /// Blank parts are recorded as null; every other part is sanitized and bounded to <see cref="EntryLength"/>.
    /// </remarks>
    public static AuditArgs ForFind(AccessQuery query)
    {
        // A null query throws before any part is read.
        ArgumentNullException.ThrowIfNull(query);
        // Null, empty and whitespace-only parts all become null before sanitizing. For example, a
        // Host of "   " is recorded as null, not as an empty string.
        static string? Prose(string? part) =>
            string.IsNullOrWhiteSpace(part) ? null : EntryNameSanitizer.SanitizeProse(part, EntryLength).Text;
        // Text and Host go through SanitizeProse, while RelatedTo and Project go through Sanitize;
        // all four are bounded to 128. Kind is not sanitized: its enum name is converted to
        // snake_case, so a name spelled like SshKey would be recorded as ssh_key. No Entry or
        // reason members are set.
        return new()
        {
            Query = new AuditQuery(
                Prose(query.Text),
                Prose(query.Host),
                query.Kind is { } kind ? JsonNamingPolicy.SnakeCaseLower.ConvertName(kind.ToString()) : null,
                string.IsNullOrWhiteSpace(query.RelatedTo) ? null
                    : EntryNameSanitizer.Sanitize(query.RelatedTo, EntryLength).Text,
                string.IsNullOrWhiteSpace(query.Project) ? null
                    : EntryNameSanitizer.Sanitize(query.Project, EntryLength).Text),
        };
    }

    /// <summary>
    /// The group and reason a run's readiness gate carried, both bounded for the local log.
    /// The reason's full length and digest are recorded exactly alongside the excerpt.
    /// </summary>
    /// <param name="group">The requested managed group, or null when the caller waited for the whole running run.</param>
    /// <param name="reason">The reason the caller supplied — its length and SHA-256 digest are recorded exactly.</param>
    /// <returns>An event carrying the sanitized group path, reason excerpt, reason length, and lowercase-hex digest.</returns>
    /// <remarks>
    /// <paramref name="group"/> is the run's readiness gate's managed group (null for the whole running run), and
    /// <paramref name="reason"/> is recorded exactly as its length and SHA-256 digest, with the excerpt the human-readable copy.
    /// </remarks>
    public static AuditArgs ForRun(string? group, string reason)
    {
        // The reason is required, but group may be null, which means the whole run.
        ArgumentNullException.ThrowIfNull(reason);
        // The group is sanitized as a path of at most 16 segments and 128 characters. ReasonLength
        // counts UTF-16 code units of the raw reason, while the digest hashes its UTF-8 bytes, so
        // "é" records a length of 1 but hashes 2 bytes. The 32-byte digest is written as 64
        // lowercase hex characters.
        return new()
        {
            Entry = group is null ? null : EntryNameSanitizer.SanitizePath(group, maximumSegments: 16, maximumLength: EntryLength).Text,
            EntryKind = group is not null ? EntryAddressKind.Path : null,
            ReasonExcerpt = EntryNameSanitizer.SanitizeProse(reason, ReasonExcerptLength).Text,
            ReasonLength = reason.Length,
            ReasonSha256 = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(reason))),
        };
    }

    /// <summary>
    /// The entry address and reason a request-credential method carried — the record of who asked for which secret on what stated reason. Written
    /// whether the request is then allowed, denied, or dropped: the count of who asked and why is
    /// what the log is for.
    /// </summary>
    /// <param name="entry">The entry address the agent requested — sanitized and recorded, well-formed or not.</param>
    /// <param name="field">The requested credential field for the guarded read, or null when the method overload carried none.</param>
    /// <param name="reason">The reason the caller supplied — its length and SHA-256 digest are recorded exactly.</param>
    /// <returns>An event carrying the sanitized entry address plus its address kind, the field, and the reason's excerpt, length, and SHA-256 digest.</returns>
    /// <remarks>
    /// A missing <paramref name="field"/> is recorded as "invalid".
    /// </remarks>
    public static AuditArgs ForCredentialRequest(string entry, string? field, string reason)
    {
        // Entry and reason are required, but field may be null.
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(reason);
        var excerpt = EntryNameSanitizer.SanitizeProse(reason, ReasonExcerptLength).Text;
        // Classification runs on the raw entry before sanitizing, so the recorded kind reflects
        // what the agent actually sent, not the cleaned text.
        var entryKind = EntryHandle.Classify(entry);
        // The same 16-segment, 128-character path bound as ForRun, so group and entry addresses
        // are cleaned alike.
        var sanitizedEntry = EntryNameSanitizer.SanitizePath(
            entry,
            maximumSegments: 16,
            maximumLength: EntryLength).Text;
        // The length and digest use the same computation as ForRun, so the same reason produces
        // the same digest in either kind of record, even when excerpts are truncated differently.
        return new()
        {
            Entry = sanitizedEntry,
            EntryKind = entryKind,
            Field = field ?? "invalid",
            ReasonExcerpt = excerpt,
            ReasonLength = reason.Length,
            ReasonSha256 = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(reason))),
        };
    }
}

/// <summary>
/// A find request's query, bounded for the local log: the questioner's own words stay what they
/// are, rendered safely. One cleaning rule, one place — raw caller strings never reach the event.
/// </summary>
/// <param name="Text">The cleaned free text the agent asked for, or null when none was supplied.</param>
/// <param name="Host">The cleaned host name the agent asked for, or null when none was supplied.</param>
/// <param name="Kind">The requested entry kind's snake_case spelling, or null when none was supplied.</param>
/// <param name="Related">The cleaned tag the agent asked for, or null when none was supplied.</param>
/// <param name="Project">The cleaned project the agent asked for, or null when none was supplied.</param>
public sealed record AuditQuery(string? Text, string? Host, string? Kind, string? Related, string? Project = null);

/// <summary>
/// A find request's responding set, bounded for the local log — the id alone correlates a success event to
/// the per-item access events it triggered.
/// </summary>
/// <param name="Id">The responding set's id, which correlates it to the per-item access events it triggered.</param>
/// <param name="Position">The one-based requested page number, or null when the set was not paged.</param>
/// <param name="Of">The total number of matches before paging.</param>
public sealed record AuditSet(string Id, int? Position, int Of);
