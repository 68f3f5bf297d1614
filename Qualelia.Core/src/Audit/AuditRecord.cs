/*
 * Defines one audit journal entry as an immutable record: the required members (Tool, Client,
 * Decision, Method, Reason) must be set in the object initializer, and every other member is
 * optional and init-only, so a built record cannot change afterwards. Defaults let producers set
 * only what applies: Args starts as AuditArgs.None, Exposure as an empty list, and the nullable
 * members as null. The two constants are published for producers, and no member here checks them,
 * so Command's length limit is applied wherever Command is assigned rather than by this type.
 * HashOf is a stateless static helper that turns an argv sequence into the lowercase hex digest
 * form used for CommandSha256.
 */
using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core.Audit;

/// <summary>One privileged invocation as one durable journal line. Schema v2: widens v1 with a
/// closed client type (<see cref="Qualelia.Core.Authorization.ClientId"/>), HOW the grant decided
/// (<see cref="AuditDecision"/>), WHICH binding blocked a denial (<see cref="AuditMethod"/>), the
/// authorised exposure list, the verified caller (PID/WIN32_PATH), and the client-declared
/// terminal provenance — display-only, never an authority input, exactly like <see cref="Tool"/>.
/// v1 lines stay readable (v1 wire names coincide and those fields are simply absent), but the
/// change is additive with schema-version revalidation rather than silent v1-parse-of-v2 — a v2
/// line fails at the old reader's v / unknown member, loudly, which beats misinterpretation (some
/// variants, e.g. namespace-level MethodDeclared, would otherwise slip past the identity match).
/// Nothing here ever carries a secret: tool names, method kinds, entry paths, lengths, opaque ids.</summary>
public sealed record AuditRecord
{
    /// <summary>Schema 2: names the widening — the loader reads v1 *and* v2, and the preserve-on-compact
    /// tails carry no stamp, so 1↔2 is invisible on disk.
    /// Schema 1: <see cref="AuditSummary"/> gains the "no-exact-grant" decision additively; v1 and
    /// v2 lines stay readable unchanged.</summary>
    public const int SchemaVersion = 2;

    /// <summary>The <see cref="Command"/> cap, enforced deterministically by the producer: clients
    /// are NOT trusted to bound their own declaration, and the journal (mode 0600,
    /// append-and-commit, unbounded) must never grow without bound from one client's say-so.</summary>
    public const int CommandLength = 256;

    /// <summary>A point-free view of the invocation subject, e.g. <c>list string [-r, ./p]</c>.
    /// An empty subject — legal, and convention says to refuse it — is kept as empty text: the
    /// record is pure data, and quietly rewriting what happened is a different (future) decision.</summary>
    public required string Tool { get; init; }

    /// <summary>Which provenance the daemon verified from; <see cref="ClientId.Direct"/> for
    /// directly adapter-building hosts (see <see cref="AuditClient"/>).</summary>
    public required AuditClient Client { get; init; }

    /// <summary>The verified unix-socket peer identity — absent for Public/WebSocket opaque
    /// provenance, and absent (rather than fabricated) when dress's reads lose a race.</summary>
    public AuditCaller? Caller { get; init; }

    /// <summary>The invocation's identifying content, or <see cref="AuditArgs.None"/>.</summary>
    public AuditArgs Args { get; init; } = AuditArgs.None;

    /// <summary>How the server's method filter decided.</summary>
    public required AuditDecision Decision { get; init; }

    /// <summary>Which checkpoint stopped it (never <see cref="AuditMethod.NotApplicable"/> for a
    /// record that has revised rows — the producer's invariant).</summary>
    public required AuditMethod Method { get; init; }

    /// <summary>The exact revision's closed reason text — see <see cref="CancellationReasons"/>.
    /// The journal is its sole durable witness (the gate's exposure row is deleted with the
    /// token), so this member preserves it past the original's removal (see
    /// <see cref="AuditCompaction.Compact"/>).</summary>
    public required string Reason { get; init; }

    /// <summary>Every <c>qualelia:entry:</c> path and nothing else — empty when
    /// <see cref="AuditMethod.HasEntryScope"/> is false, so the record can never claim a scope the
    /// checkpoint cross-check wouldn't agree with.</summary>
    public IReadOnlyList<string> Exposure { get; init; } = [];

    /// <summary>Session grants only, and only when the endure outcome is known: the cached session's
    /// id, NEVER its secret. Users correlate "died now" (undone) against a silently expired claim
    /// (opaque token); ids were already listable via status/drop, so nothing new is exposed.</summary>
    public string? Session { get; init; }

    /// <summary>The vault the exposure resolved to, when the paths agree on one — requests with a
    /// vault argument and single-vault revisions. Absent otherwise; the journal is then honest
    /// about the scope ("any vault") the tokens document. Derived from the persisted gate rows we
    /// produce ourselves (exposure-writeups), never from client-supplied paths or keys.</summary>
    public string? Vault { get; init; }

    /// <summary>
    /// Has no default, unlike Exposure, so a record built without it holds null rather than an
    /// empty list, and readers can tell "not recorded" apart from "recorded as none". Record value
    /// equality compares this list by reference, so two records whose Entries lists hold the same
    /// strings but are separate list objects compare unequal.
    /// </summary>
    public IReadOnlyList<string>? Entries { get; set; }

    /// <summary>Tool-calls-grant duration revisions only — otherwise absent — the launch-time
    /// command the client DECLARED (it has program + subcommand + label + policies, not the argv;
    /// a free-form human string an overreader could mistake for the launch itself). Current asks
    /// also carry its <see cref="CommandSha256"/> bridge; the sealed tail stays authoritative.</summary>
    /// <remarks>Capped at <see cref="CommandLength"/> <b>by the producer, deterministically</b> — a
    /// client may already have ignored its own (advisory) 256-char cap, and the journal must not
    /// carry that authority. Control characters and ANSI escapes are stripped even though the
    /// journal only ever renders its own contents: a terminal-hostile newline is display
    /// corruption this file should not be able to even hold.</remarks>
    public string? Command { get; init; }

    /// <summary>The collision-bounded bridge from an outcome to the exactly matching request
    /// command-digest row. <see cref="HashOf"/> is the producer-asserted producer, so the exact
    /// cardinality invariant lives in one place.</summary>
    public string? CommandSha256 { get; set; }

    /// <summary>The persistent checkpoint-revision id this revision replaced — grounds its own
    /// line in the durable states/events sequence, so the audit and the operator's
    /// state/check-point view match without inference.</summary>
    public string? Checkpoint { get; init; }

    /// <summary>The invocation's own result — its banner row—lives in
    /// <see cref="AuditSummary.Banner"/> — when the producer could read it: present after the run
    /// that caused this revision finished (by anyone — law-7), absent when a client whose own
    /// revision bookkeeping lost a race (a pre-login banner race) restated. Duration outcomes are
    /// graded spend recorded by the products that recognise the exact acceptance event; revision
    /// cancellations stay absent.</summary>
    public AuditSummary? Summary { get; init; }

    /// <summary>Set on records that witness the creation or expiry of a persistent checkpoint
    /// (relationship rule C-1/C-2): an <c>EmptiedRemove</c> restatement creates the new checkpoint
    /// and removes the old, exactly like an <c>Actual</c> one, so it is journalled as
    /// <see cref="AuditRemoval.Emptied"/>.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("removed")]
    public AuditRemoval? Removal { get; init; }

    /// <summary>Set on the ONE synthetic record that <see cref="AuditCompaction.Compact"/>
    /// appends before moving anything retired aside: the relocate-to-date rule's auditable
    /// trace (that a historical tail left the active file and where it went). Absent,
    /// obviously, on every client-submitted record. Carries the <b>destination filename</b> only;
    /// the filename is not derived from argv and discloses no path.</summary>
    public string? Compaction { get; init; }

    /// <summary><c>HashOf :: set IReadOnlyList&lt;string&gt; -&gt; string</c> — lowercase SHA-256
    /// (64 hex) of the NUL-joined argv: the spec's <c>command_sha256</c>, so a kept tool-calls
    /// ask's bytes are provable against the journal and vice versa. Unambiguous and frameable —
    /// <c>\n</c> is a legal byte INSIDE an argument, so a newline separator would frame one
    /// request's argv as another's.</summary>
    public static string HashOf(IEnumerable<string> argv)
    {
        // A null sequence throws ArgumentNullException before any hashing. An empty sequence is
        // allowed and hashes the empty string, which gives one fixed digest.
        ArgumentNullException.ThrowIfNull(argv);
        // The whole argv is built into one string first and encoded and hashed once afterwards, so
        // the digest depends only on the final joined text, not on how the arguments were
        // enumerated.
        var canonical = new StringBuilder();
        // Every argument is followed by a NUL, the last one included, so each argument is
        // terminated rather than separated. For example, ["ab","c"] becomes "ab\0c\0" and
        // ["a","bc"] becomes "a\0bc\0", which differ. An empty argv gives "" while [""] gives
        // "\0", so the two also hash differently. Changing the separator, or dropping the trailing
        // NUL, changes every digest and breaks matching against digests already stored.
        foreach (var item in argv) canonical.Append(item).Append('\0');
        // The joined text is encoded as UTF-8, so non-ASCII arguments hash by their UTF-8 bytes.
        // SHA-256 yields 32 bytes, and ToHexStringLower renders them as 64 lowercase hex
        // characters; comparisons against stored digests must therefore use the same lowercase
        // form.
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(canonical.ToString())));
    }
}
