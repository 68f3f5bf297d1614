/*
 * Builds every audit-log record the vault helper writes, one static factory per tool, each filling
 * an AuditRecord and putting names, fields, paths and reasons through length-bounded sanitising
 * before they reach the record. Credential is the shared core: Save, ItemChange, SetReleased and
 * SetRefused call it and then replace its Tool (and, for sets, its Set) on a copy made with
 * `with`. The env spawns (EnvRun, ShellLoad, TokenRun) all go through the private SetRun, each
 * passing a delegate that finishes SetRun's reason text. BrowserFill extends Browser the same way.
 * The only shared state is a set of constants, so the factories can be called in any order and
 * from any thread.
 */
using Qualelia.Core.Approval;
using Qualelia.Core.Browser;
using Qualelia.Core.Editing;
using Qualelia.Core.Ipc;
using Qualelia.Core.Tokens;

namespace Qualelia.Core.Audit;

/// <summary>
/// The shared vocabulary for what qualelia wrote in the log: the tool names, the
/// pre-prompt "listed" detail, and the shape of each request's line. Centralised so
/// every writer and every reader of the local log agrees on the words, and so adding a
/// tool touches one file rather than the caller.
/// </summary>
public static class RequestRecords
{
    /// <summary>The field a browser's tab-listing record names.</summary>
    internal const string BrowserListField = "list";

    /// <summary>The length an audited name, field or attachment is cut to.</summary>
    private const int _nameLength = 128;

    /// <summary>A merge's reason is a bounded sentence describing what happened, not an entry address, free text from another program's input.</summary>
    private const int _mergeReasonLength = 4096;

    /// <summary>
    /// The budget, in UTF-8 bytes of the JSON array, for the item names a merge's record
    /// lists; an item that would overrun it is left out of the list.
    /// </summary>
    private const int _mergeEntriesBytes = 32768;

    /// <summary>An env run's client: the wire name of the session runner, so the log says which command spawned the program.</summary>
    public const string SessionRunner = "qualelia run --session";

    /// <summary>The rules command's wire name: the fixed client whose every row is the person using the tool on this machine.</summary>
    public const string RulesClient = "qualelia clients";

    /// <summary>The suffix an env run's reason carries when the person pressed Open terminal in the app.</summary>
    public const string OpenTerminalPressed = ", Open terminal pressed in the app";

    /// <summary>
    /// The record an item-name list leaves: who asked, with what outcome, for the
    /// entries <paramref name="exposure"/> says it may be shown.
    /// </summary>
    public static AuditRecord Listing(
        AuditClient client,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault) =>
        new()
        {
            Tool = "list_entry_names",
            Client = client ?? throw new ArgumentNullException(nameof(client)),
            Decision = decision,
            Method = method,
            Reason = reason ?? throw new ArgumentNullException(nameof(reason)),
            Exposure = exposure ?? throw new ArgumentNullException(nameof(exposure)),
            Session = session,
            Vault = vault,
        };

    /// <summary>The item-name list's granted record, with <paramref name="count"/> held as "listed N item names", the number a list screen shows.</summary>
    public static AuditRecord Listed(
        AuditClient client,
        int count,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault) =>
        Listing(
            client,
            AuditDecision.Granted,
            AuditMethod.Exposure,
            FormattableString.Invariant($"listed {count} item names"),
            exposure,
            session,
            vault);

    /// <summary>
    /// The record a search leaves: what was searched for and who asked, for the entries
    /// <paramref name="exposure"/> says the client is allowed to see.
    /// </summary>
    public static AuditRecord Finding(
        AuditClient client,
        AccessQuery query,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault) =>
        new()
        {
            Tool = "find_access",
            Client = client ?? throw new ArgumentNullException(nameof(client)),
            Args = AuditArgs.ForFind(query ?? throw new ArgumentNullException(nameof(query))),
            Decision = decision,
            Method = method,
            Reason = reason ?? throw new ArgumentNullException(nameof(reason)),
            Exposure = exposure ?? throw new ArgumentNullException(nameof(exposure)),
            Session = session,
            Vault = vault,
        };

    /// <summary>
    /// The search's own screened record: what to say the search came up with. Made
    /// <see cref="AuditDecision.Granted"/> rather than held for a prompt, because "found
    /// two items" is not a request to release anything; the release a follow-up makes is
    /// held on its own prompt and audited on its own record. What it adds is the count of
    /// items found and of the further items they link to.
    /// </summary>
    public static AuditRecord Found(
        AuditClient client,
        AccessQuery query,
        IReadOnlyList<FoundAccess> found,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault)
    {
        // Only `found` is checked here; the client and query are checked inside Finding, which
        // this method returns through.
        ArgumentNullException.ThrowIfNull(found);
        // Counts the linked names that are not themselves among the found items, each name once.
        // Example: found A and B, where A links to B and C and B links to C, gives link names B,
        // C, C; removing the found names leaves C, so linked is 1.
        var linked = found
            .SelectMany(item => item.Links)
            .Select(link => link.Name)
            .Except(found.Select(item => item.Entry.Listing.Name))
            .Distinct()
            .Count();
        // For two found items and one linked name the reason reads "found 2 items and linked 1
        // more"; a single hit reads "found 1 item and linked 0 more", because Count makes the noun
        // singular only at exactly one.
        return Finding(
            client,
            query,
            AuditDecision.Granted,  // Not held: nothing here is released, so
            AuditMethod.Exposure,   // there is no prompt for the record to
            // name; the client's requests are what the log answers for.
            FormattableString.Invariant($"found {Count(found.Count, "item")} and linked {linked} more"),
            exposure,
            session,
            vault);
    }

    /// <summary>
    /// A naming's reason, with the attachment the ask named kept in the audit line: the
    /// release line writes it, and so must every refusal for that release, because a
    /// log that kept one answer's name while dropping a refused answer's would hide
    /// which name the client asked for.
    /// </summary>
    public static string Naming(string? attachment, string reason) =>
        attachment is null
            ? reason
            : reason + "; attachment " + EntryNameSanitizer.Sanitize(attachment, _nameLength).Text;

    /// <summary>
    /// The record of one credential ask, shared by the prompt and the exposure path.
    /// The entry and the field are the client's own words; a resolved entry replaces
    /// the asked one as a sanitised path.
    /// </summary>
    public static AuditRecord Credential(
        AuditClient client,
        string entry,
        string field,
        string? statedReason,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        string? resolvedEntry,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault,
        string? item = null)
    {
        // The client, field, reason and exposure are checked before any sanitising. The entry and
        // stated reason are passed to AuditArgs.ForCredentialRequest as they are.
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(field);
        ArgumentNullException.ThrowIfNull(reason);
        ArgumentNullException.ThrowIfNull(exposure);
        // Only a field the protocol knows is audited, cleaned of control characters;
        // any other word the client sends is left out, so a hostile line can never
        // put an invented field in the log.
        var cleaned = CredentialFields
            .IsRequestable(field)
            ? EntryNameSanitizer
                .Sanitize(field, _nameLength)
                .Text
            : null;
        // `cleaned` is null for a field the protocol does not know, so the args can carry no field
        // at all while still keeping the client's entry and stated reason.
        var asked = AuditArgs.ForCredentialRequest(entry, cleaned, statedReason);
        // Only a non-empty resolved entry replaces the asked address. With null or empty, the
        // client's own wording stays and `item` is ignored, because the item id is only attached
        // next to a resolved path.
        if (resolvedEntry is { Length: > 0 })
        {
            // The `with` copy keeps everything ForCredentialRequest set, such as the stated reason
            // and the field, and swaps in the address, marks it as a path and attaches the item
            // id. The path is sanitised with the same bounds every path in this class uses.
            asked = asked with
            {
                Entry = EntryNameSanitizer.SanitizePath(resolvedEntry, 16, _nameLength).Text,
                EntryKind = EntryAddressKind.Path,
                Item = item,
            };
        }
        // Every caller that reuses this record for another tool overwrites Tool on a copy, so
        // "request_credential" appears only for a direct credential ask.
        return new AuditRecord
        {
            Tool = "request_credential",
            Client = client,
            Args = asked,
            Decision = decision,
            Method = method,
            Reason = reason,
            Exposure = exposure,
            Session = session,
            Vault = vault,
        };
    }

    /// <summary>
    /// The set's answer, one record per field released in order: each names the member's
    /// own resolution, its own set position, and the count released, so a reader learns
    /// every field the human handed over. The members are the client's addresses,
    /// audited as a single ask's are.
    /// </summary>
    public static IReadOnlyList<AuditRecord> SetReleased(
        AuditClient client,
        string set,
        IReadOnlyList<SetItem> asked,
        string? statedReason,
        IReadOnlyList<SetField> released,
        string reason,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault)
    {
        // Each released field at position i is audited against asked[i], so `asked` must hold at
        // least as many members as `released` has fields.
        ArgumentNullException.ThrowIfNull(asked);
        ArgumentNullException.ThrowIfNull(released);
        // An empty `released` yields an empty list, so a set that released nothing writes no
        // records here.
        var records = new List<AuditRecord>();
        // The index from Select gives both the member lookup and the one-based position, so three
        // released fields carry positions 1 of 3, 2 of 3 and 3 of 3, all as granted by prompt.
        records.AddRange(released.Select((field, index) =>
        {
            // The field's own resolved entry and item go in as the resolution, so each record
            // names the item that field really came from, not just the client's address.
            var member = Credential(
                client,
                asked[index].Entry,
                field.Field,
                statedReason,
                AuditDecision.Granted,
                AuditMethod.Prompt,
                reason,
                field.Entry,
                exposure,
                session,
                vault,
                field.Item);
            // Each member record is copied with the set's tool name, and its args are copied with
            // the set's name, this field's position and the released total.
            return member with
            {
                Tool = "request_linked_set",
                Args = member.Args with
                {
                    Set = new AuditSet(set, index + 1, released.Count)
                },
            };
        }));
        return records;
    }

    /// <summary>
    /// The set's single held record: what the human declined, with what could be
    /// resolved delegating the boundary enforcement to <see cref="Credential"/>
    /// exactly as the single held ask does.
    /// </summary>
    public static AuditRecord SetRefused(
        AuditClient client,
        string set,
        IReadOnlyList<SetItem> asked,
        string? statedReason,
        AuditMethod method,
        string reason,
        IReadOnlyList<string> entries,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault)
    {
        // Both lists are checked because the first member and the first resolved entry are read
        // from them just below.
        ArgumentNullException.ThrowIfNull(asked);
        ArgumentNullException.ThrowIfNull(entries);
        // One record whatever the outcome: its audited address is the first member's,
        // since no single target can stand for the set; the set itself carries the
        // client's own naming.
        var firstItem = asked.Count > 0 ? asked[0] : new SetItem(string.Empty, string.Empty);
        // With no members the address and field passed on are empty strings, so a refused set
        // still leaves one record. The first resolved entry, when there is one, becomes the
        // record's resolved path, exactly as for a single ask.
        var first = RequestRecords.Credential(
            client,
            firstItem.Entry,
            firstItem.Field,
            statedReason,
            AuditDecision.Denied,
            method,
            reason,
            entries.Count > 0 ? entries[0] : null,
            exposure,
            session,
            vault);
        // The position is null because the refusal covers the whole set. The total is the number
        // of members asked for, not the number of fields released.
        var refused = first with
        {
            Tool = "request_linked_set",
            Args = first.Args with
            {
                Set = new AuditSet(set, null, asked.Count),
            },
        };
        // Entries is set on the copy after the `with` expression, so the record Credential
        // returned is left unchanged. An empty list leaves Entries null; otherwise every resolved
        // entry is sanitised as a path with the same bounds as the address.
        refused.Entries = entries.Count <= 0
            ? null
            : new List<string>(entries.Select(entry =>
                EntryNameSanitizer.SanitizePath(entry, 16, _nameLength).Text));
        return refused;
    }

    /// <summary>
    /// The record of a save, built on the credential record: the save's address
    /// stands as both the asked and the resolved entry, and its name as the field.
    /// </summary>
    public static AuditRecord Save(
        AuditClient client,
        SaveRequest request,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        string? session,
        string? vault)
    {
        // Only the request is checked here; the client and reason are checked inside Credential.
        ArgumentNullException.ThrowIfNull(request);
        // Passing Where as both the asked and the resolved entry means a non-empty address is
        // always recorded in its sanitised path form. The save's name goes through the field slot,
        // so Credential audits it only when it is a requestable credential field.
        var record = Credential(
            client,
            request.Where,
            request.Named,
            request.Reason,
            decision,
            method,
            reason,
            request.Where,
            request.Exposure,
            session,
            vault);
        // Only the tool name changes. Everything else, including the exposure taken from the
        // request, is Credential's record.
        return record with { Tool = "request_save" };
    }

    /// <summary>
    /// The audited record of a change to an existing entry: the change's name rides the
    /// same shared sanitisation the entry and field do, and the resolved address is
    /// recorded when the caller has one.
    /// </summary>
    public static AuditRecord ItemChange(
        AuditClient client,
        ItemChangeRequest request,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        string? resolved,
        string? item,
        string? session,
        string? vault)
    {
        // Only the request is checked here; the other arguments are checked inside Credential.
        ArgumentNullException.ThrowIfNull(request);
        // The change name takes the field slot, so it is recorded only when Credential accepts it
        // as a requestable field; otherwise the args carry no field. The resolved address and the
        // item id are attached only when `resolved` is non-empty.
        var record = Credential(
            client,
            request.Entry,
            request.Change,
            request.Reason,
            decision,
            method,
            reason,
            resolved,
            request.Exposure,
            session,
            vault,
            item);
        // Only the tool name changes. The change request's own stated reason is already carried in
        // the args.
        return record with { Tool = "request_item_change" };
    }

    /// <summary>
    /// The record of a completed run. The release reason is the reason the CLI states;
    /// the run's own reason is the caller's request; and the command rides along
    /// sanitised and bounded, so the log never carries a control character, with a hash
    /// of the program and its arguments.
    /// </summary>
    public static AuditRecord Run(
        AuditClient client,
        RunArguments asked,
        string? program,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        IReadOnlyList<string> entries,
        IReadOnlyList<string> exposure,
        string? session,
        string? vault)
    {
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(asked);
        ArgumentNullException.ThrowIfNull(reason);
        ArgumentNullException.ThrowIfNull(exposure);
        // A set name is recorded only when a project is given and no references are; the profile
        // falls back to "dev" when none is named. Any other shape leaves `named` null.
        var named = asked is
            {
                Project: { } project,
                References: null,
            }
            ? EnvProfileNames.SetName(
                project,
                asked.Profile ?? "dev")
            : null;
        // The command line is first sanitised to the long bound this class uses for merge reasons,
        // then cut to 256 characters when the record is built: a 300-character command keeps its
        // first 255 characters plus "…", 256 characters in all.
        var command = DisplayTextSanitizer.Sanitize(
            EnvReleasePrompt.CommandLine(asked.Command),
            _mergeReasonLength).Text;
        // `entries` is stored as given. Unlike the set and merge records, this record does not
        // path-sanitise it.
        var record = new AuditRecord
        {
            Tool = "run",
            Client = client,
            Args = AuditArgs.ForRun(named, asked.Reason),
            Decision = decision,
            Method = method,
            Reason = reason,
            Exposure = exposure,
            Session = session,
            Vault = vault,
            Entries = entries,
            Command = command.Length > AuditRecord.CommandLength ? string.Concat(command.AsSpan(0, AuditRecord.CommandLength - 1), "…") : command,
        };
        // The hash is only computed when the command has at least one cell, so an empty command
        // leaves CommandSha256 unset.
        if (asked.Command.Count > 0)
        {
            // The first cell is the resolved program when the caller has one, otherwise the
            // command's own first word. The hash therefore covers the program actually run
            // together with the arguments as given.
            var cells = new List<string>
            {
                program ?? asked.Command[0],
            };
            // The arguments are hashed as given, not in the sanitised and shortened form stored in
            // Command.
            cells.AddRange(asked.Command.Skip(1));
            record.CommandSha256 = AuditRecord.HashOf(cells);
        }
        return record;
    }

    /// <summary>
    /// The record of a durable access-rule mutation. Raw consent text stays local: the audit
    /// stream names the act, not the words that stated it.
    /// </summary>
    public static AuditRecord AccessChange(
        AuditClient client,
        string statedReason,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        string? session,
        string? vault) =>
        new()
        {
            Tool = "access_change",
            Client = client ?? throw new ArgumentNullException(nameof(client)),
            Args = statedReason == null
                ? throw new ArgumentNullException(nameof(statedReason))
                : statedReason.Length == 0
                    ? AuditArgs.None
                    : AuditArgs.ForRun(null, statedReason),
            Decision = decision,
            Method = method,
            Reason = reason ?? throw new ArgumentNullException(nameof(reason)),
            Session = session,
            Vault = vault,
        };

    /// <summary>
    /// The record of a terminal-editor write, named from the edit itself: the path and
    /// field it touches and a sentence saying what it does; an environment edit names its
    /// variable, never its value.
    /// </summary>
    public static AuditRecord Edit(
        AuditClient client,
        TerminalEdit edit,
        AuditDecision decision,
        AuditMethod method,
        string? session,
        string? vault)
    {
        // Both arguments are checked before the switch reads the edit's members.
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(edit);
        // Maps each edit kind to the address it touches, the field it names, and a sentence for
        // the reason. For example, SetFields with fields "a" and "b" gives "sets 2 fields: a, b".
        // Environment edits use the address "project/environment" with the variable's key as the
        // field, and any kind not listed falls to an empty path with "an edit".
        var (path, field, action) = edit switch
        {
            AddItem add => (TerminalEdit.PathOf(add.Name), (string?)null, "creates the item"),
            SetPassword set => (TerminalEdit.PathOf(set.Name), "password", "sets the item's password"),
            SetFields fields => (TerminalEdit.PathOf(fields.Name), (string?)null,
                "sets " + Count(fields.Fields.Count, "field") + ": "
                + string.Join(", ", fields.Fields.Select(write => write.Name))),
            RemoveItem remove => (remove.Item, (string?)null, "removes the item"),
            RotatePassword rotate => (TerminalEdit.PathOf(rotate.Name), "password",
                "replaces the item's password with a generated one"),
            RemoveField removeField => (removeField.Item, removeField.Field, "removes a field"),
            EnvSetKey setKey => (setKey.Project + "/" + setKey.Environment, setKey.Key, "sets a variable"),
            EnvRemoveKey removeKey => (removeKey.Project + "/" + removeKey.Environment, removeKey.Key,
                "removes a variable"),
            EnvPullFile pull => (pull.Project + "/" + pull.Environment, (string?)null,
                "imports a .env file"),
            TagItem tag => (tag.Item, (string?)null,
                tag.Tagging
                    ? "tags the item into " + tag.Project + "/" + tag.Environment
                    : "untags the item from " + tag.Project + "/" + tag.Environment),
            _ => (string.Empty, (string?)null, "an edit"),
        };
        // Every address, item path or environment, is sanitised as a path.
        return new AuditRecord
        {
            Tool = "terminal_edit",
            Client = client,
            Args = new AuditArgs
            {
                Entry = EntryNameSanitizer.SanitizePath(path, 16, _nameLength).Text,
                EntryKind = EntryAddressKind.Path,
                Field = field == null
                    ? null
                    : EntryNameSanitizer.Sanitize(field, _nameLength).Text,
            },
            Decision = decision,
            Method = method,
            Reason = EntryNameSanitizer.SanitizeProse(
                    "qualelia " + edit.Verb + " " + action,
                    200)
                .Text,
            Session = session,
            Vault = vault,
        };
    }

    /// <summary>
    /// The record of a sync merge settled into this vault. One record for the whole
    /// event: the items changed in both copies and those kept against a deletion are
    /// listed once each while they fit the byte budget, and the reason counts both.
    /// </summary>
    public static AuditRecord Merge(
        AuditClient client,
        VaultMergeReport report,
        string? session,
        string? vault)
    {
        // The report's Conflicts and Kept lists are both read below, so the report must be
        // non-null.
        ArgumentNullException.ThrowIfNull(client);
        ArgumentNullException.ThrowIfNull(report);
        // Ordinal comparison on the shown form means two items that differ only in case are both
        // listed.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var entries = new List<string>();
        // The running size of the JSON array the listed names would make, compared against the
        // byte budget.
        var used = 2;  // The brackets of the JSON array.
        // Conflicts come first, so when the budget runs short, items changed in both copies are
        // listed before items kept against a deletion.
        foreach (var item in report.Conflicts.Select(conflict => conflict.Item)
                     .Concat(report.Kept.Select(kept => kept.Item)))
        {
            var shown = ApprovalPrompt.Shown(item);
            // Each name costs its JSON-encoded UTF-8 length plus 3 bytes, for its two quotes and a
            // separating comma. A name encoding to 2 bytes costs 5, taking `used` from 2 to 7.
            var cost = System.Text.Json.JsonEncodedText.Encode(shown).EncodedUtf8Bytes.Length + 3;
            // The seen set is only consulted when the name fits, because the budget test comes
            // first.
            if (used + cost > _mergeEntriesBytes || !seen.Add(shown))
            {
                // Skipping rather than stopping lets a later, shorter name still fit after a long
                // one has been left out.
                continue;
            }
            entries.Add(shown);
            used += cost;
        }
        // The reason counts the full report, not the names that fit, so it can count more items
        // than Entries lists.
        var parts = new List<string>();
        if (report.Conflicts.Count > 0)
        {
            parts.Add(Count(report.Conflicts.Count, "item") + " changed in both copies");
        }
        if (report.Kept.Count > 0)
        {
            parts.Add(Count(report.Kept.Count, "item") + " kept against a deletion");
        }
        // With 2 conflicts and 1 kept item the reason ends ": 2 items changed in both copies; 1
        // item kept against a deletion". With neither, the sentence stops at "saved it".
        var reason = parts.Count == 0
            ? "merged another program's save with the changes this copy held, and saved it"
            : "merged another program's save with the changes this copy held, and saved it: "
              + string.Join("; ", parts);
        // A merge is always recorded as granted by the Merged method, with the reason bounded by
        // the long reason limit.
        return new AuditRecord
        {
            Tool = "vault_merge",
            Client = client,
            Decision = AuditDecision.Granted,
            Method = AuditMethod.Merged,
            Reason = EntryNameSanitizer.SanitizeProse(reason, _mergeReasonLength).Text,
            Session = session,
            Vault = vault,
            Entries = entries,
        };
    }

    /// <summary>
    /// The record of a browser pairing act: pairing names no credential, so its row answers
    /// only who asked, what was done, and what came of it. The pairing id rides the client.
    /// </summary>
    public static AuditRecord Browser(
        BrowserIdentity identity,
        string? pairing,
        BrowserAct act,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        string? session,
        string? vault)
    {
        // The identity and the reason are checked before the client is built from the identity's
        // id and the pairing.
        ArgumentNullException.ThrowIfNull(identity);
        ArgumentNullException.ThrowIfNull(reason);
        // The act is recorded in the field slot. Any act value not named in the switch is logged
        // as "pair", and the reason is cut as prose to 200 characters.
        return new()
        {
            Tool = "browser",
            Client = AuditClient.Of(identity.Id, null, pairing),
            Args = new AuditArgs
            {
                Field = act switch
                {
                    BrowserAct.Check => "check",
                    BrowserAct.Remove => "remove",
                    BrowserAct.Fill => "fill",
                    BrowserAct.List => BrowserListField,
                    _ => "pair",
                }
            },
            Decision = decision,
            Method = method,
            Reason = EntryNameSanitizer.SanitizeProse(reason, 200).Text,
            Session = session,
            Vault = vault,
        };
    }

    /// <summary>
    /// The record of a fill release: the browser act plus the origin it was bound to, and,
    /// when the fill named an item, that item's path and id, so a log line says which item
    /// was filled where.
    /// </summary>
    public static AuditRecord BrowserFill(
        BrowserIdentity identity,
        string? pairing,
        EntryName? item,
        string origin,
        AuditDecision decision,
        AuditMethod method,
        string reason,
        string? session,
        string? vault)
    {
        // Only the origin is checked here; the identity and the reason are checked inside Browser.
        ArgumentNullException.ThrowIfNull(origin);
        // The origin is appended as ", on " plus the origin before Browser sanitises the reason,
        // so the origin counts toward the 200-character prose limit.
        var record = Browser(
            identity,
            pairing,
            BrowserAct.Fill,
            decision,
            method,
            reason + ", on " + origin,
            session,
            vault);
        // With no item the record stays exactly as Browser built it. With one, its path is
        // sanitised with the same bounds as every other path, and its id is added to a copy of the
        // args.
        return item is null
            ? record
            : record with
            {
                Args = record.Args with
                {
                    Entry = EntryNameSanitizer.SanitizePath(TerminalEdit.PathOf(item), 16, _nameLength).Text,
                    Item = item.Uuid,
                },
            };
    }

    /// <summary>
    /// Makes the noun singular only for exactly one: 1 gives "1 item", while 0 and 3 give "0 items"
    /// and "3 items". The invariant format keeps digit formatting independent of the machine's
    /// culture.
    /// </summary>
    private static string Count(int n, string noun) =>
        n == 1
            ? "1 " + noun
            : FormattableString.Invariant($"{n} {noun}s");

    /// <summary>
    /// An env run is still a spawn of the session runner whatever it feeds the child, so
    /// its row reuses the run's own wire name; what differentiates a vault environment from
    /// an ordinary session is only the reason text, which names what the child was handed.
    /// </summary>
    public static AuditRecord EnvRun(
        string project,
        string profile,
        AuditMethod method,
        EnvReply reply,
        string? session,
        string? vault,
        bool confirmedInApp = false,
        bool opensTerminal = false) =>
        SetRun(
            new AuditClient(SessionRunner, CoreInfo.Version, null),
            project,
            profile,
            method,
            reply,
            said => confirmedInApp && reply.Set.Outcome == EnvOutcome.Resolved
                ? said + (method == AuditMethod.Pressed
                    ? (opensTerminal ? OpenTerminalPressed : ", pressed in the app")
                    : ", confirmed in the app")
                : said,
            session,
            vault);

    /// <summary>The wire name a shell process states: <c>qualelia hook zsh</c>, the shell-kind vocabulary's own words.</summary>
    public static string ShellHook(ShellKind shell) =>
        "qualelia hook " + ShellKinds.Wire(shell);

    /// <summary>
    /// A shell load's record: the shell's own wire name as the client, and, when given,
    /// what the environment was loaded into appended to the reason. The method is the
    /// requester's own claim.
    /// </summary>
    public static AuditRecord ShellLoad(
        ShellKind shell,
        string project,
        string? stage,
        AuditMethod method,
        EnvReply reply,
        string? into,
        string? session,
        string? vault) =>
        SetRun(
            new AuditClient(ShellHook(shell), CoreInfo.Version, null),
            project,
            stage,
            method,
            reply,
            said => into is null ? said : said + ", " + into,
            session,
            vault);

    /// <summary>
    /// A token session's record: it shares the run tool, and the only distinguishing words
    /// are the token's id and name (bounded as a name is, so a log line carries no control
    /// character smuggled into it), so this line answers who ran under which token.
    /// </summary>
    public static AuditRecord TokenRun(
        string project,
        string profile,
        TokenInfo? token,
        EnvReply reply,
        string? session,
        string? vault) =>
        SetRun(
            new AuditClient("qualelia run --token", CoreInfo.Version, null),
            project,
            profile,
            AuditMethod.Token,
            reply,
            said => token is null
                ? said
                : TokenAuditReason.Format(
                    token.Id,
                    EntryNameSanitizer.Sanitize(token.Name, _nameLength)
                        .Text,
                    said),
            session,
            vault);

    /// <summary>
    /// The shared record for an env spawn: a resolving one grants, counts its variables in
    /// the reason and lists its entries as shown; a refusing one leaves its refusal as the
    /// reason. The address is the environment's <c>env/project/profile</c> path.
    /// </summary>
    private static AuditRecord SetRun(
        AuditClient client,
        string project,
        string profile,
        AuditMethod method,
        EnvReply reply,
        Func<string, string> reason,
        string? session,
        string? vault)
    {
        // ShellLoad passes its stage as the profile, so a null stage throws here.
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentNullException.ThrowIfNull(reply);
        // Only a Resolved outcome grants. Every other outcome produces a denied record with no
        // entries.
        var resolved = reply.Set.Outcome == EnvOutcome.Resolved;
        // A resolved spawn is described by its variable count, for example "3 variable(s)". A
        // refused one uses the reply's own reason when it is non-empty, otherwise the set's
        // refusal text.
        var said = resolved
            ? $"{reply.Set.Variables.Count} variable(s)"
            : reply.Reason.Length > 0 ? reply.Reason : reply.Set.Refusal;
        // The caller's delegate finishes the reason from `said`. For instance, EnvRun confirmed in
        // the app by the Pressed method with opensTerminal set turns "3 variable(s)" into "3
        // variable(s), Open terminal pressed in the app".
        return new AuditRecord
        {
            Tool = "run",
            Client = client,
            Args = new AuditArgs
            {
                Entry = EntryNameSanitizer.SanitizePath($"env/{project}/{profile}", 16, _nameLength).Text
            },
            Decision = resolved ? AuditDecision.Granted : AuditDecision.Denied,
            Method = method,
            Reason = reason(said),
            Session = session,
            Vault = vault,
            Entries = resolved ? reply.Set.Entries.Select(ApprovalPrompt.Shown).ToList() : null,
        };
    }
}
