/*
 * Reads and writes one TOML-shaped rules file beside the computer's id file. Reading goes through
 * TryReadFile, which runs Toml.TryDecode and Toml.TryParse under _limits, then TryParse. TryParse
 * hands each section to TryRules, TryAgent, TryAnswer, TryPick or TryRetiredFill, runs checks over
 * the whole document, and yields the rules, the seal text and the covered string the seal is
 * checked against. Writing runs the other way through Render, which is also what Canonical
 * returns, so a sealed write and a later read agree on the same text. No seal is computed or
 * compared here: callers supply it when writing and check it after reading.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Qualelia.Core.Audit;
using Qualelia.Core.Ownership;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Agents;

/// <summary>
/// The agent rules file: settings a person's qualelia wrote, sealed with a key the vault
/// holds. Whatever reads it reads it through here, so a bad file is every reader's bad file.
/// </summary>
public sealed class AgentRulesFile(string path, string homeIdPath)
{
    /// <summary>The section a file's seal is.</summary>
    private const string _sealTable = "seal";
    /// <summary>The key a file's seal is under, in <see cref="_sealTable"/>.</summary>
    private const string _macKey = "mac";

    /// <summary>The section a file's settings are.</summary>
    private const string _rulesTable = "rules";
    /// <summary>The section each known agent is.</summary>
    private const string _agentTable = "agent";
    /// <summary>The key whether an agent shows a usernames request at all.</summary>
    private const string _usernameKey = "username";
    /// <summary>The key whether an agent sees the entries an item lists itself from.</summary>
    private const string _linkedHostsKey = "hosts_and_references";
    /// <summary>The key an agent names itself with.</summary>
    private const string _nameKey = "name";
    /// <summary>The key whether an agent may ask to run a command.</summary>
    private const string _runKey = "run";

    /// <summary>The section each remembered answer is.</summary>
    private const string _alwaysTable = "always";
    /// <summary>The section each remembered pick is.</summary>
    private const string _pickTable = "pick";
    /// <summary>The key a remembered answer or pick is for.</summary>
    private const string _agentKey = "agent";
    /// <summary>The key a remembered answer is about.</summary>
    private const string _itemKey = "item";
    /// <summary>The key a remembered answer or pick is about.</summary>
    private const string _fieldKey = "field";
    /// <summary>The key a remembered answer is.</summary>
    private const string _ruleKey = "rule";

    /// <summary>The section a retired fill is, one a file written before still holds.</summary>
    private const string _fillTable = "fill";
    /// <summary>The key a retired fill's pairing is under.</summary>
    private const string _pairingKey = "pairing";
    /// <summary>The key a retired fill's paired client is under.</summary>
    private const string _pairedKey = "paired";
    /// <summary>The key a retired fill's origin is under before it named a website.</summary>
    private const string _originKey = "origin";
    /// <summary>The key a retired fill's website is under, in <see cref="_fillTable"/>.</summary>
    private const string _siteKey = "site";

    /// <summary>The most remembered answers and picks a file holds.</summary>
    private const int _maximumRemembered = AgentRules.MaximumRemembered;
    /// <summary>
    /// The shape a file may take: the limits of <see cref="TomlLimits.Policy"/>, grown to
    /// hold what qualelia writes. The pair limit covers the largest table: an
    /// <c>[[agent]]</c> section with every rule.
    /// </summary>
    private static readonly TomlLimits _limits = TomlLimits.Policy with
    {
        Tables = 322,
        Pairs = FieldCategories.Ruled.Count + 2,
        Lines = 2816,
        Bytes = 262144,
        LineLength = 1024,
        StringLength = 640
    };

    /// <summary>The path written, as it is named.</summary>
    public string Path { get; } = path ?? throw new ArgumentNullException(nameof(path));

    /// <summary>The file that holds this computer's id, read and written by every process.</summary>
    public string HomeIdPath { get; } = homeIdPath ?? throw new ArgumentNullException(nameof(homeIdPath));

    /// <summary>The file a vault's person-bound rules live in, beside its other files.</summary>
    public static AgentRulesFile For(string home, VaultIdentity vault) =>
        new(QualeliaHome.AgentsPath(home, vault), QualeliaHome.HomeIdPath(home));

    /// <summary>The one file every vault this computer opens shares its settings through.</summary>
    public static AgentRulesFile Shared(string home) =>
        new(QualeliaHome.SharedAgentsPath(home), QualeliaHome.HomeIdPath(home));

    /// <summary>
    /// The settings as the file wrote them, whatever its seal is: what re-sealing one as it
    /// is keeps and a copy carries. False when the file cannot be read as rules.
    /// </summary>
    public bool TryRead([NotNullWhen(true)] out AgentRules? rules, out string problem)
    {
        // Only the rules are kept. A missing file still succeeds with the defaults, because
        // TryReadFile treats absence as no settings rather than as a failure.
        rules = TryReadFile(out var read, out problem) ? read.Rules : null;
        return rules is not null;
    }

    /// <summary>
    /// The settings and the seal the file holds — what a reader checks it against — with the
    /// remembered picks and answers sealed before per-agent settings existed read as what
    /// they chose. False when the file cannot be read as rules: what it is keeps.
    /// </summary>
    public bool TryReadFile([NotNullWhen(true)] out RulesFileRead? read, out string problem)
    {
        byte[] bytes;
        try
        {
            // The whole file is read at once, and Toml.TryDecode then holds it to the byte cap in
            // _limits, 262144 bytes.
            bytes = File.ReadAllBytes(Path);
        }
        catch (Exception caught) when (caught is FileNotFoundException or DirectoryNotFoundException)
        {
            // A missing file or folder is not an error: it reads as AgentRules.Defaults with no
            // seal and Present false, so a computer that never wrote rules starts from the
            // defaults.
            read = new RulesFileRead(AgentRules.Defaults, Seal: null, Present: false);
            problem = string.Empty;
            return true;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            // Any other I/O or permission failure is reported rather than defaulted, so an
            // unreadable file never silently turns into the defaults.
            read = null;
            problem = Path + " could not be read: " + caught.Message;
            return false;
        }
        // Three stages short-circuit in order: decoding bytes to text, parsing text into tables,
        // then reading tables as rules. The failing stage's message is prefixed with the path.
        if (!Toml.TryDecode(bytes, _limits, out var text, out problem) ||
            !Toml.TryParse(text, _limits, out var document, ref problem) ||
            !TryParse(document, out var rules, out var seal, out var covered, out problem))
        {
            read = null;
            problem = Path + ": " + problem;
            return false;
        }
        // Covered is set here to the rendering plus any retired fills. This overrides the record's
        // own default, which is the rendering alone.
        read = new RulesFileRead(rules, seal, Present: true) { Covered = covered };
        problem = string.Empty;
        return true;
    }

    /// <summary>The id this computer's files are bound under, or <c>null</c> when there is none yet.</summary>
    public string? HomeId()
    {
        try
        {
            // Trim drops the newline TryEnsureHomeId writes after the id.
            var id = File.ReadAllText(HomeIdPath).Trim();
            // Only exactly 32 lowercase hex letters count. Anything else, including upper-case
            // hex, reads as no id, so TryEnsureHomeId would write a fresh one over it.
            return id.Length == 32 && id.All(char.IsAsciiHexDigitLower) ? id : null;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            // A missing file lands here too, since FileNotFoundException derives from IOException,
            // and reads as no id yet.
            return null;
        }
    }

    /// <summary>Records this computer's id where it does not already; false when the file cannot be.</summary>
    public bool TryEnsureHomeId([NotNullWhen(true)] out string? id, out string problem)
    {
        // An id already on disk is kept as it is, so every file bound under it stays bound.
        id = HomeId();
        problem = string.Empty;
        if (id is not null)
            return true;
        try
        {
            // 16 random bytes turn into exactly 32 lowercase hex letters, the only shape HomeId
            // accepts, so the fresh id reads back as written.
            var fresh = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
            HomeFiles.Replace(HomeIdPath, Encoding.UTF8.GetBytes(fresh + '\n'));
            id = fresh;
            return true;
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            problem = HomeIdPath + " could not be written: " + caught.Message;
            return false;
        }
    }

    /// <summary>The bytes a seal is computed over: <paramref name="rules"/> as the file renders them.</summary>
    public static string Canonical(AgentRules rules)
    {
        ArgumentNullException.ThrowIfNull(rules);
        // The seal input is only what Render produces. It leaves out the header comments TryWrite
        // adds and the seal section itself, so a seal computed from this string matches a file
        // TryWrite writes with it.
        return Render(new TomlWriter(_limits), rules).ToString();
    }

    /// <summary>
    /// Writes <paramref name="rules"/> over what is there, sealed when
    /// <paramref name="seal"/> is given. False when a file holds something qualelia would
    /// rather leave than overwrite, or the write fails, and says why.
    /// </summary>
    public bool TryWrite(AgentRules rules, string? seal, out string problem)
    {
        ArgumentNullException.ThrowIfNull(rules);
        // An existing file that fails to read is left untouched rather than overwritten, so
        // nothing qualelia cannot read is lost. A missing file passes straight through.
        if (File.Exists(Path) && !TryReadFile(out _, out problem))
        {
            problem += "; qualelia left it as it is";
            return false;
        }
        // Agent names, answer fields, pick names and pick fields are all tried with
        // TomlWriter.CanWrite before anything is built, so a value the writer cannot quote fails
        // the write with nothing on disk changed.
        if (rules.Agents.FirstOrDefault(agent => !CanWrite(agent.Name)) is { } unwritable)
        {
            problem = "an agent's name cannot be written: " + unwritable.Name;
            return false;
        }
        if (rules.Answers.Any(answer => !CanWrite(answer.Field)) ||
            rules.Picks.Any(pick => !CanWrite(pick.Name) || !CanWrite(pick.Field)))
        {
            problem = "a remembered answer names a field or an item that cannot be written";
            return false;
        }
        // These comment lines fall outside Canonical's output, so they never change what a seal
        // covers.
        var writer = new TomlWriter(_limits)
            .Comment(" What every AI agent gets on this computer. qualelia writes this file and seals it with a key the vault holds;")
            .Comment(" a change made anywhere else is ignored, and every value is asked about, until it is set again in qualelia.");
        Render(writer, rules);
        // The seal section always comes last, after every rendered section; without a seal the
        // file is written unsealed.
        if (seal is not null)
            writer.BlankLine().Table(_sealTable).Text(_macKey, seal);
        try
        {
            // Nothing reaches disk until every check has passed and the whole text is built.
            HomeFiles.Replace(Path, Encoding.UTF8.GetBytes(writer.ToString()));
        }
        catch (Exception caught) when (caught is IOException or UnauthorizedAccessException)
        {
            problem = Path + " could not be written: " + caught.Message;
            return false;
        }
        problem = string.Empty;
        return true;
    }

    /// <summary>Writes the sections for <paramref name="rules"/>.</summary>
    private static TomlWriter Render(TomlWriter writer, AgentRules rules)
    {
        // The order is fixed: rules, then agents, then answers, then picks. Canonical and Covered
        // both use this rendering, so changing the order changes every seal's input.
        writer.Table(_rulesTable).Text(_usernameKey, rules.ShowsUsername ? "shown" : "hidden");
        // When hidden, the key is left out, and a later read keeps AgentRules.Defaults' value for
        // it, because TryParse starts from the defaults.
        if (rules.ShowsLinkedHosts)
            writer.Text(_linkedHostsKey, "shown");
        // Every ruled category is written in the global section, even one still at ask, so a read
        // restores each one explicitly.
        foreach (var category in FieldCategories.Ruled)
            writer.Text(FieldCategories.Key(category), Word(rules.RuleFor(category)));
        foreach (var agent in rules.Agents)
        {
            // run goes out as the number 1 or 0, with an explanatory comment; TryAgent accepts
            // only those two numbers.
            writer.BlankLine().Table(_agentTable).Text(_nameKey, agent.Name).Number(_runKey, agent.Run ? 1 : 0,
                "1 lets it ask to run commands, each run asked");
            foreach (var category in FieldCategories.Ruled)
            {
                // An agent section lists only the categories RuleFor returns a rule for. That
                // keeps its pairs within name, run and one per category, which is the Pairs limit
                // of FieldCategories.Ruled.Count + 2.
                if (rules.RuleFor(agent.Name, category) is { } ruled)
                    writer.Text(FieldCategories.Key(category), Word(ruled));
            }
        }
        foreach (var answer in rules.Answers)
        {
            // Each answer becomes its own always section holding exactly the four keys TryAnswer
            // requires, and no others.
            writer.BlankLine().Table(_alwaysTable).Text(_agentKey, answer.Agent).Text(_itemKey, answer.Item)
                .Text(_fieldKey, answer.Field).Text(_ruleKey, Word(answer.Rule));
        }
        foreach (var pick in rules.Picks)
        {
            // Each pick holds exactly the four keys TryPick requires: agent, name, field and item.
            writer.BlankLine().Table(_pickTable).Text(_agentKey, pick.Agent).Text(_nameKey, pick.Name)
                .Text(_fieldKey, pick.Field).Text(_itemKey, pick.Item);
        }
        return writer;
    }

    /// <summary>The file as <paramref name="rules"/> renders it, with the fills written before them retired rather than read.</summary>
    private static string Covered(AgentRules rules, IReadOnlyList<(string Site, string[] Texts)> fills)
    {
        // The rules are rendered first and every fill is appended after them, whatever its place
        // in the file. A fill's position between other sections therefore never changes the
        // covered text.
        var writer = Render(new TomlWriter(_limits), rules);
        foreach (var fill in fills)
        {
            var (site, texts) = fill;
            // The site key is written under the name it was read with, site or origin, so the
            // covered text reproduces either shape. The texts come in TryRetiredFill's order:
            // pairing, paired, site, item.
            writer.BlankLine().Table(_fillTable).Text(_pairingKey, texts[0]).Text(_pairedKey, texts[1])
                .Text(site, texts[2]).Text(_itemKey, texts[3]);
        }
        return writer.ToString();
    }

    /// <summary>Whether <paramref name="value"/> is a quoted word the grammar finds.</summary>
    private static bool CanWrite(string value) =>
        new TomlWriter(_limits).CanWrite(_nameKey, value);

    /// <summary>
    /// Reads a parsed document as rules. Top-level settings leave the defaults; an agent
    /// section names one agent, what it sees of the vault and what a run may do; an
    /// <c>always</c> section remembers one allow or block; a <c>pick</c> section remembers
    /// which item an agent is handed. The file holds at most 128 remembered rules, the
    /// shape is the grammar's: a string under 640 letters, a line shorter than 1,024 — all
    /// under 256 KiB.
    /// </summary>
    /// <param name="document">The document the grammar found.</param>
    /// <param name="rules">The rules when the document is settings the file keeps.</param>
    /// <param name="seal">The seal the document holds, or <c>null</c> when it holds none.</param>
    /// <param name="covered">The bytes of the document's sealed body — the seal check input.</param>
    /// <param name="error">None when the document is settings the file keeps; why not otherwise.</param>
    private static bool TryParse(TomlDocument document, [NotNullWhen(true)] out AgentRules? rules,
        out string? seal, out string covered, out string error)
    {
        // Outputs are cleared first, so every early return leaves them null or empty.
        rules = null;
        seal = null;
        covered = string.Empty;
        // Parsing builds on the defaults, so any setting a file leaves out keeps its default
        // value.
        var current = AgentRules.Defaults;
        var agents = new List<KnownAgent>();
        var agentCategories = new List<AgentCategoryRule>();
        var answers = new List<RememberedAnswer>();
        var picks = new List<RememberedPick>();
        var fills = new List<(string Site, string[] Texts)>();
        var sawRules = false;
        // Sections are visited in file order. Each kind's reader rejects a malformed section at
        // once, and the first error ends the whole read.
        foreach (var table in document.Tables)
        {
            switch (table.Name)
            {
                case _sealTable:
                    // A second seal is refused rather than letting the later one win.
                    if (seal is not null)
                    {
                        error = At(table.Line) + ": only one [[seal]] section is read";
                        return false;
                    }
                    // The seal must be exactly one text pair keyed mac; an extra key, or a number,
                    // fails.
                    if (table.Pairs.Count != 1 || table.Pairs[0] is not { Key: _macKey, Value.Kind: TomlValueKind.Text } one)
                    {
                        error = At(table.Line) + ": [[seal]] holds one mac";
                        return false;
                    }
                    seal = one.Value.Text;
                    break;
                case _rulesTable:
                    // Only one rules section is accepted, so a later one cannot quietly override
                    // settings set in an earlier one.
                    if (sawRules)
                    {
                        error = At(table.Line) + ": only one [[rules]] section is read";
                        return false;
                    }
                    sawRules = true;
                    if (!TryRules(table, current, out current, out error))
                        return false;
                    break;
                case _agentTable:
                    // TryAgent appends this agent's per-category rules to the shared list itself.
                    // They join the rules only after every section has been read.
                    if (!TryAgent(table, out var agent, agentCategories, out error))
                        return false;
                    agents.Add(agent);
                    break;
                case _alwaysTable:
                    if (!TryAnswer(table, out var answer, out error))
                        return false;
                    answers.Add(answer);
                    break;
                case _pickTable:
                    if (!TryPick(table, out var pick, out error))
                        return false;
                    picks.Add(pick);
                    break;
                case _fillTable:
                    // Retired fills feed only the covered text and never reach the rules.
                    if (!TryRetiredFill(table, out var fill, out error))
                        return false;
                    fills.Add(fill);
                    break;
                // An unknown section fails the whole file instead of being skipped.
                default:
                    error = At(table.Line) + ": [[" + table.Name + "]] is not a section qualelia reads here";
                    return false;
            }
        }
        // Agent names must be unique under ordinal comparison, so two names that differ only in
        // case count as two agents.
        if (agents.Select(agent => agent.Name).Distinct(StringComparer.Ordinal).Count() != agents.Count)
        {
            error = "two [[agent]] sections name the same agent";
            return false;
        }
        // The cap is shared between answers and picks. For example, 100 answers and 29 picks make
        // 129, which is over the 128 allowed, and the file fails.
        if (answers.Count + picks.Count > _maximumRemembered)
        {
            error = $"qualelia reads at most {_maximumRemembered} [[{_alwaysTable}]] and [[{_pickTable}]] sections";
            return false;
        }
        // Duplicates are judged within each kind: two answers with the same agent, item and field
        // fail, and so do two picks with the same agent, name and field. An answer and a pick may
        // share them. Items were lowercased when read, so one UUID written in two cases still
        // counts as a duplicate.
        if (answers.GroupBy(answer => (answer.Agent, answer.Item, answer.Field))
                .Any(same => same.Count() > 1) ||
            picks.GroupBy(pick => (pick.Agent, pick.Name, pick.Field)).Any(same => same.Count() > 1))
        {
            error = "two sections remember an answer for the same agent and field";
            return false;
        }
        // The parsed agents replace the defaults' list, then Read applies the per-agent rules,
        // answers and picks together.
        rules = (current with { Agents = agents })
            .Read(agentCategories, answers, picks);
        // The covered text comes from the rules just built rather than from the raw bytes. Blank
        // lines, comments and the seal section never affect it, but every retired fill does.
        covered = Covered(rules, fills);
        error = string.Empty;
        return true;
    }

    /// <summary>
    /// The document's global settings beside <paramref name="start"/>: one <c>[[rules]]</c>
    /// section whose pairs each name one setting qualelia reads — whether a username is
    /// shown, whether linked hosts and references are, and a category's rule — and nothing else.
    /// </summary>
    private static bool TryRules(TomlTable table, AgentRules start, out AgentRules rules, out string error)
    {
        rules = start;
        foreach (var pair in table.Pairs)
        {
            // Every key in the rules section must hold a quoted word; a number fails before the
            // key is even looked up.
            if (pair.Value.Kind is not TomlValueKind.Text)
            {
                error = At(pair.Line) + ": " + pair.Key + " is a quoted word";
                return false;
            }
            // username and hosts_and_references each take only shown or hidden. continue skips the
            // category lookup below.
            if (string.Equals(pair.Key, _usernameKey, StringComparison.Ordinal))
            {
                switch (pair.Value.Text)
                {
                    case "shown":
                        rules = rules with { ShowsUsername = true };
                        continue;
                    case "hidden":
                        rules = rules with { ShowsUsername = false };
                        continue;
                    default:
                        error = At(pair.Line) + ": username is \"shown\" or \"hidden\"";
                        return false;
                }
            }
            if (string.Equals(pair.Key, _linkedHostsKey, StringComparison.Ordinal))
            {
                switch (pair.Value.Text)
                {
                    case "shown":
                        rules = rules with { ShowsLinkedHosts = true };
                        continue;
                    case "hidden":
                        rules = rules with { ShowsLinkedHosts = false };
                        continue;
                    default:
                        error = At(pair.Line) + ": hosts_and_references is \"shown\" or \"hidden\"";
                        return false;
                }
            }
            // Any other key must be a ruled category's key, as FieldCategories.TryParseKey reads it.
            if (!FieldCategories.TryParseKey(pair.Key, out var category) ||
                !TryWord(pair.Value.Text, out var one))
            {
                error = $"{At(pair.Line)}: {pair.Key} = \"{pair.Value.Text}\" is not a rule qualelia reads; each is ask, allow or block";
                return false;
            }
            // allow goes through Allowing, while ask and block go through With. If the same
            // category appears twice, the later pair applies on top of the earlier one.
            rules = one is CategoryRule.Allow ? rules.Allowing(category, true) : rules.With(category, one);
        }
        error = string.Empty;
        return true;
    }

    /// <summary>
    /// One agent's section: its name, and any word a rule goes by. False, and says why, when
    /// the name is absent or unusable, or a rule is not a rule qualelia reads.
    /// </summary>
    private static bool TryAgent(
        TomlTable table,
        [NotNullWhen(true)] out KnownAgent? agent,
        List<AgentCategoryRule> agentCategories,
        out string error)
    {
        agent = null;
        // The name must be a text that AgentNames.IsNamed accepts. The error points the reader to
        // the bridge's --client-label as the value to use.
        if (!table.TryGet(_nameKey, out var name) || name.Value.Kind != TomlValueKind.Text ||
            !AgentNames.IsNamed(name.Value.Text))
        {
            error = At(table.Line) + ": an [[agent]] section needs a name, its bridge's --client-label";
            return false;
        }
        // Absent, an agent runs nothing: what its file never granted qualelia will not run.
        var run = false;
        if (table.TryGet(_runKey, out var runs))
        {
            // run must be the number 0 or 1, so 2, -1 or a quoted "1" all fail.
            if (runs.Value.Kind is not TomlValueKind.Number || runs.Value.Number is < 0 or > 1)
            {
                error = At(runs.Line) + ": run is 0 or 1";
                return false;
            }
            run = runs.Value.Number == 1;
        }
        // name and run were handled above, so every remaining key must be a ruled category holding
        // ask, allow or block.
        foreach (var pair in table.Pairs.Where(pair => pair.Key is not _nameKey and not _runKey))
        {
            if (!FieldCategories.TryParseKey(pair.Key, out var category))
            {
                error = At(pair.Line) + ": " + pair.Key + " is not a key qualelia reads in [[agent]]";
                return false;
            }
            if (pair.Value.Kind is not TomlValueKind.Text || !TryWord(pair.Value.Text, out var one))
            {
                error = At(pair.Line) + ": " + pair.Key + " is ask, allow or block";
                return false;
            }
            // Per-agent rules go into the shared list under the agent's name as soon as they are
            // read. If the name later proves a duplicate, TryParse fails the whole file anyway.
            agentCategories.Add(new(name.Value.Text, category, one));
        }
        agent = new(name.Value.Text, run);
        error = string.Empty;
        return true;
    }

    /// <summary>
    /// One remembered answer: naming an agent, a UUID and a field, holding allow or block.
    /// False, and says why, when it is not named that way.
    /// </summary>
    private static bool TryAnswer(TomlTable table, [NotNullWhen(true)] out RememberedAnswer? answer, out string error)
    {
        answer = null;
        // TryTexts returns the four values in the order asked: agent, item, field, rule.
        if (!TryTexts(table, [_agentKey, _itemKey, _fieldKey, _ruleKey], out var texts, out error))
            return false;
        // An empty field fails. ask is refused even though TryWord knows it, because an answer is
        // kept only as allow or block.
        if (!AgentNames.IsNamed(texts[0]) || !AgentRules.IsItem(texts[1]) || texts[2].Length is 0 ||
            !TryWord(texts[3], out var rule) || rule is CategoryRule.Ask)
        {
            error = At(table.Line) + ": an [[always]] section names an agent, an item's UUID and a field, and its rule is allow or block";
            return false;
        }
        // The item UUID is lowercased, so the same UUID written in upper or lower case compares
        // equal in TryParse's duplicate check.
        answer = new(texts[0], texts[1].ToLowerInvariant(), texts[2], rule);
        return true;
    }

    /// <summary>
    /// One remembered pick: naming an agent, the name an item asked for, a field, and the
    /// UUID that name resolved to. False, and says why, when it is not named that way.
    /// </summary>
    private static bool TryPick(TomlTable table, [NotNullWhen(true)] out RememberedPick? pick, out string error)
    {
        pick = null;
        if (!TryTexts(table, [_agentKey, _nameKey, _fieldKey, _itemKey], out var texts, out error))
            return false;
        // Here the item UUID is the fourth value, following the key order agent, name, field,
        // item.
        if (!AgentNames.IsNamed(texts[0]) || texts[1].Length is 0 || texts[2].Length is 0 || !AgentRules.IsItem(texts[3]))
        {
            error = At(table.Line) + ": a [[pick]] section names an agent, the name it asked for, a field and an item's UUID";
            return false;
        }
        // Only the UUID is lowercased; the name the agent asked for stays exactly as written.
        pick = new(texts[0], texts[1], texts[2], texts[3].ToLowerInvariant());
        return true;
    }

    /// <summary>
    /// One retired fill: its pairing, the client holding that pairing, the site it asked for
    /// and the item it produced. It is kept only so the bytes a seal covers stay as written;
    /// a shape no fill takes fails.
    /// </summary>
    private static bool TryRetiredFill(
        TomlTable table,
        out (string Site, string[] Texts) fill,
        out string error)
    {
        fill = default;
        // A fill names its site, or, when written earlier, its origin.
        var site = table.TryGet(_siteKey, out _) ? _siteKey : _originKey;
        if (!TryTexts(table, [_pairingKey, _pairedKey, site, _itemKey], out var texts, out error))
            return false;
        // Only the item is lowercased; pairing, paired client and site stay as written.
        texts[3] = texts[3].ToLowerInvariant();
        fill = (site, texts);
        return true;
    }

    /// <summary>
    /// The quoted words of a section, in the order given: exactly the keys and nothing
    /// else. False, and says why, when it holds another shape.
    /// </summary>
    private static bool TryTexts(TomlTable table, string[] keys, [NotNullWhen(true)] out string[]? texts, out string error)
    {
        texts = null;
        // Matching the pair count to the key count, and finding every key as text, means the
        // section holds exactly these keys. A fifth key, a missing one or a number fails.
        if (table.Pairs.Count != keys.Length || keys.Any(key =>
                !table.TryGet(key, out var pair) || pair.Value.Kind is not TomlValueKind.Text))
        {
            error = $"{At(table.Line)}: [[{table.Name}]] holds {string.Join(", ", keys)}, each a quoted word";
            return false;
        }
        // Values come out in the order of keys, not the file's order, so callers index them by
        // position. The empty fallback is never taken after the check above.
        texts = keys.Select(key => table.TryGet(key, out var pair) ? pair.Value.Text : string.Empty).ToArray();
        error = string.Empty;
        return true;
    }

    /// <summary>Where a section starts, in the words an error reports.</summary>
    private static string At(int line) => string.Create(CultureInfo.InvariantCulture, $"line {line}");

    /// <summary>The word a rule is written as.</summary>
    private static string Word(CategoryRule rule) => rule switch
    {
        CategoryRule.Allow => "allow",
        CategoryRule.Block => "block",
        _ => "ask"
    };

    /// <summary>The rule a word is, and whether it is one.</summary>
    private static bool TryWord(string word, out CategoryRule rule)
    {
        (bool Known, CategoryRule Value) result = word switch
        {
            "ask" => (true, CategoryRule.Ask),
            "allow" => (true, CategoryRule.Allow),
            "block" => (true, CategoryRule.Block),
            _ => (false, CategoryRule.Ask)
        };
        // An unknown word returns false, with Ask as its value, so callers must check the result
        // before using the rule.
        rule = result.Value;
        return result.Known;
    }
}

/// <summary>
/// What an agent rules file holds and how it is sealed: the settings, the seal a file ends
/// with when there is one, and the bytes that seal was computed over once qualelia has read
/// the file — the check a reader runs is against <see cref="Covered"/>.
/// </summary>
public sealed record RulesFileRead(AgentRules Rules, string? Seal, bool Present)
{
    /// <summary>
    /// The bytes a seal is computed over, and what a check is against: the file's settings
    /// with every retired fill in the shape it was written.
    /// </summary>
    public string Covered { get; init; } = AgentRulesFile.Canonical(Rules);

    /// <summary>Whether the file holds retired fills: what it covers is more than its settings render as.</summary>
    public bool HoldsRetiredFills => !string.Equals(Covered, AgentRulesFile.Canonical(Rules), StringComparison.Ordinal);
}
