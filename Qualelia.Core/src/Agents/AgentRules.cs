/*
 * Holds an immutable set of rules that decides whether a named agent receives a field's value. The
 * rules come in three layers: shared settings per category, an agent's own rule per category, and
 * remembered answers for one item and field. Alongside them it keeps remembered picks, which map a
 * requested name to an item. Every change returns a new record through `with`, so a caller keeps
 * the old store until it saves the new one. Decide reads the answer first, then the agent's own
 * rule, then RuleFor, and DecidePicked follows only the answer. Allow enters only through the
 * Allowing methods with confirmed true, while With and Narrowing refuse it, and Known registers
 * agents on first use within the caps.
 */
using System.Collections.Concurrent;
using System.Text;

namespace Qualelia.Core.Agents;

/// <summary>
/// What reaches an agent, kept beside the rules and the known agents: Settings sets a rule for
/// every category, per-agent rules override it for one agent, and answers remember what a person
/// said when a request named an item and a field.
/// </summary>
/// <remarks>
/// Start from <see cref="Defaults"/>, choose a category's rule with <see cref="With(FieldCategory,
/// CategoryRule)"/>, and ask <see cref="RuleFor(FieldCategory)"/>. Passkeys are blocked no matter
/// where the rules came from, and Urls never prompt; the rest are exactly what the record says.
/// </remarks>
public sealed record AgentRules
{
    /// <summary>
    /// Answers and picks together: past this, remembering refuses, so a month of requests cannot
    /// grow the store without bound.
    /// </summary>
    public const int MaximumRemembered = 128;

    /// <summary>
    /// Agents that may be known and overridden at once: a bridge connects per Claude Code pane
    /// and the store keeps entries after their panes close, so without a ceiling one broken or
    /// hostile local process asking for distinct labels could grow the file without bound.
    /// </summary>
    public const int MaximumAgents = 64;

    /// <summary>The settings rule for each ruled category; a category not held here follows the settings.</summary>
    private Dictionary<FieldCategory, CategoryRule> Rules { get; init; } = [];

    /// <summary>Kept in the order the agents became known, so a record round-trips.</summary>
    private readonly IReadOnlyList<KnownAgent> _agents = [];

    /// <summary>
    /// Whether known agents may read usernames whatever each rule says: on by default, since a
    /// username on its own is the smallest of the shown categories.
    /// </summary>
    public bool ShowsUsername { get; init; } = true;

    /// <summary>Whether known agents see the hosts the websites name: off by default.</summary>
    public bool ShowsLinkedHosts { get; init; }

    /// <summary>The agents whose own rules the store knows.</summary>
    public IReadOnlyList<KnownAgent> Agents
    {
        get => _agents;
        init
        {
            ArgumentNullException.ThrowIfNull(value);
            // Names are compared ordinally, so "a" and "A" count as two agents. A list of three
            // agents where two share a name gives 2 distinct against a count of 3 and throws.
            // Known adds agents through this setter, so registering a 65th agent throws here.
            if (value.Select(agent => agent.Name).Distinct(StringComparer.Ordinal).Count() != value.Count
                || value.Count > MaximumAgents)
            {
                throw new ArgumentException($"agents need distinct names, at most {MaximumAgents}", nameof(value));
            }
            // The collection expression builds a new list, so later changes to the caller's list
            // do not reach the record.
            _agents = [.. value];
        }
    }

    /// <summary>
    /// Per-agent rules: exceptions to the settings rules for one agent, below a remembered
    /// answer and above the settings rule.
    /// </summary>
    public IReadOnlyList<AgentCategoryRule> AgentCategories { get; private init; } = [];

    /// <summary>Named answers that outrank rules for one field on one item.</summary>
    public IReadOnlyList<RememberedAnswer> Answers { get; private init; } = [];

    /// <summary>Named picks: which item reaches this agent when its request names the item, for one shape.</summary>
    public IReadOnlyList<RememberedPick> Picks { get; private init; } = [];

    /// <summary>Whether another answer or pick can still be remembered.</summary>
    public bool HasRoom => Answers.Count + Picks.Count < MaximumRemembered;

    /// <summary>The store's baseline: every rule set to its day-one state and no agents known.</summary>
    public static AgentRules Defaults { get; } = new();

    /// <summary>The shown rule for a category, ignoring names: blocked for passkeys, allowed for URLs.</summary>
    public CategoryRule RuleFor(FieldCategory category) => category switch
    {
        FieldCategory.Passkey => CategoryRule.Block,
        FieldCategory.Url => CategoryRule.Allow,
        FieldCategory.Username => ShowsUsername ? CategoryRule.Allow : CategoryRule.Ask,
        _ => Rules.TryGetValue(category, out var rule) ? rule : CategoryRule.Ask
    };

    /// <summary>An agent's own rule for a category, or none, which leaves the settings rule standing.</summary>
    public CategoryRule? RuleFor(string agent, FieldCategory category) =>
        AgentCategories.FirstOrDefault(own => Same(own.Agent, agent) && own.Category == category)?.Rule;

    /// <summary>
    /// The rule that governs an agent asking for a category, with where it came from.
    /// </summary>
    /// <remarks>
    /// A remembered answer for the same agent, item and field outranks the agent's own rule for a
    /// ruled category, which outranks the settings rule. Passkeys and unnamed agents always take
    /// the settings rule.
    /// </remarks>
    public DecidedRule Decide(string agent, string? item, string field, FieldCategory category)
    {
        // The field is checked before any branch, so a null field throws even for a passkey or an
        // unnamed agent.
        ArgumentNullException.ThrowIfNull(field);
        // Passkeys and agents for which AgentNames.IsNamed is false never consult answers or agent
        // rules. For passkeys, RuleFor returns Block whatever Rules holds.
        if (category == FieldCategory.Passkey || !AgentNames.IsNamed(agent))
        {
            return new DecidedRule(RuleFor(category), RuleLevel.Settings);
        }

        // Without an item no answer can match, so the decision falls through to the agent's rule
        // or the settings rule.
        if (item is not null)
        {
            // Agent and field must match exactly, but the item is matched ignoring case.
            // Remembering stores items lowercased, so an uppercase item id still finds its answer.
            // The first match decides.
            var answer = Answers.FirstOrDefault(answer =>
                Same(answer.Agent, agent) && SameItem(answer.Item, item) && Same(answer.Field, field));
            if (answer is not null)
            {
                return new DecidedRule(answer.Rule, RuleLevel.Item);
            }
        }

        // An agent's own rule counts only for categories in FieldCategories.Ruled. For other
        // categories it is ignored and the settings rule decides. For example, agent x holding its
        // own Block for a ruled category, with no answer, gets DecidedRule(Block, Agent).
        return FieldCategories.Ruled.Contains(category) && RuleFor(agent, category) is { } own
            ? new DecidedRule(own, RuleLevel.Agent)
            : new DecidedRule(RuleFor(category), RuleLevel.Settings);
    }

    /// <summary>
    /// The rule a request for a picked item follows: only a remembered answer for that item,
    /// field and agent decides it, anything else allows, and passkeys are always blocked.
    /// </summary>
    public CategoryRule DecidePicked(string agent, string item, string field, FieldCategory category)
    {
        // This check must stay ahead of Decide. Decide reports passkeys at Settings level, which
        // the next lines would turn into Allow.
        if (category == FieldCategory.Passkey)
        {
            return CategoryRule.Block;
        }

        var decided = Decide(agent, item, field, category);
        // Only an Item-level result is passed on; an agent or settings rule, even Block, yields
        // Allow. With settings Block and no answer the result is Allow, while a remembered Block
        // answer gives Block.
        return decided.Level is RuleLevel.Item ? decided.Rule : CategoryRule.Allow;
    }

    /// <summary>
    /// The rules that bear on one category, item and field, one line each: the settings rule,
    /// the agents' own rules, the answers and the picks.
    /// </summary>
    internal string Governing(string? item, string field, FieldCategory category) =>
        string.Join(
            '\n',
            RuleFor(category).ToString(),
            string.Join(',', AgentCategories
                .Where(own => own.Category == category)
                .Select(own => $"{own.Agent}={own.Rule}")
                .Order(StringComparer.Ordinal)),
            string.Join(',', Answers
                .Where(answer => item is not null && SameItem(answer.Item, item) && Same(answer.Field, field))
                .Select(answer => $"{answer.Agent}={answer.Rule}")),
            string.Join(',', Picks
                .Where(pick => Same(pick.Field, field))
                .Select(pick => $"{pick.Agent}:{pick.Name}={pick.Item}")));

    /// <summary>The item a remembered pick names for this agent, name and field, or none.</summary>
    public string? PickFor(string agent, string name, string field) =>
        AgentNames.IsNamed(agent)
            ? Picks.FirstOrDefault(pick =>
                  Same(pick.Agent, agent) && Same(pick.Name, name) && Same(pick.Field, field))?.Item
            : null;

    /// <summary>This store with the settings replacing one category's rule.</summary>
    /// <remarks>
    /// Throws for <see cref="CategoryRule.Allow"/>, which comes from <see cref="Allowing(FieldCategory, bool)"/> alone.
    /// </remarks>
    public AgentRules With(FieldCategory category, CategoryRule rule)
    {
        // Unconfirmed throws for Allow before anything changes, and Set throws for a category
        // outside Ruled.
        Unconfirmed(rule);
        return Set(category, rule);
    }

    /// <summary>Setting a category to allow every agent without asking: the app's confirmed change.</summary>
    public AgentRules Allowing(FieldCategory category, bool confirmed) =>
        confirmed ? Set(category, CategoryRule.Allow) : this;

    /// <summary>English for the allow the person confirmed: every agent, without asking.</summary>
    public static string AllowConfirmation(FieldCategory category) =>
        $"Every agent will receive every {FieldCategories.One(category)} value without asking.";

    /// <summary>This store with an agent's own rule replacing the category's: a bridge or CLI may ask for one.</summary>
    /// <remarks>
    /// Throws for <see cref="CategoryRule.Allow"/>: <see cref="Allowing(string,
    /// FieldCategory, bool)"/> sets it, and only on the app's confirmation.
    /// </remarks>
    public AgentRules With(string agent, FieldCategory category, CategoryRule? rule)
    {
        // A null rule removes the agent's own rule, so only a non-null rule is checked.
        if (rule is { } unconfirmed)
        {
            Unconfirmed(unconfirmed);
        }

        // SetFor registers an unknown agent, so setting a rule for a new name also adds it to
        // Agents with Run false.
        return SetFor(agent, category, rule);
    }

    /// <summary>Making an agent's category allowed without asking: the page's confirmed change.</summary>
    public AgentRules Allowing(string agent, FieldCategory category, bool confirmed) =>
        confirmed ? SetFor(agent, category, CategoryRule.Allow) : this;

    /// <summary>
    /// English for the allow the page confirmed: this agent, without asking, with the others
    /// untouched.
    /// </summary>
    public static string AllowConfirmation(string agent, FieldCategory category) =>
        $"{agent} will receive every {FieldCategories.One(category)} value without asking.";

    /// <summary>This store with one item answer added, replacing the same key.</summary>
    /// <remarks>
    /// The newest answer goes last; past <see cref="MaximumRemembered"/> answers and picks,
    /// remembering throws rather than dropping any.
    /// </remarks>
    public AgentRules Remembering(RememberedAnswer answer, bool confirmed)
    {
        ArgumentNullException.ThrowIfNull(answer);
        // Validation runs before the confirmed check, so a malformed answer throws even when
        // unconfirmed. The item must pass IsItem, and Ask is refused because a remembered
        // answer must allow or block.
        if (!AgentNames.IsNamed(answer.Agent) || !IsItem(answer.Item) || answer.Field.Length == 0 || answer.Rule == CategoryRule.Ask)
        {
            throw new ArgumentException("a remembered answer names an agent, an item and a field, and allows or blocks", nameof(answer));
        }

        // When unconfirmed, the same instance comes back unchanged and nothing is checked against
        // the room limit.
        if (!confirmed)
        {
            return this;
        }

        // Drops any held answer with the same agent, item (ignoring case) and field. A replacement
        // therefore does not count against the limit.
        var others = Answers
            .Where(held => !Same(held.Agent, answer.Agent)
                           || !SameItem(held.Item, answer.Item)
                           || !Same(held.Field, answer.Field))
            .ToList();
        // Room is counted without the entry being replaced. With 127 entries held, a new key
        // passes (127 < 128) and the store reaches 128. The next new key throws, yet replacing an
        // existing key at 128 passes because others leaves 127.
        Room(others.Count + Picks.Count);
        // The new answer goes last, with its item lowercased so stored items are uniform; KeyOf
        // lowercases as well, so the key is unchanged.
        return this with { Answers = [.. others, answer with { Item = answer.Item.ToLowerInvariant() }] };
    }

    /// <summary>This store with one item pick added, replacing the same key.</summary>
    /// <remarks>
    /// Equal shapes under different names are different picks.
    /// </remarks>
    public AgentRules Remembering(RememberedPick pick, bool confirmed)
    {
        ArgumentNullException.ThrowIfNull(pick);
        // A pick needs a named agent, a non-empty name and field, and an item that passes IsItem.
        // As with answers, this runs before the confirmation check.
        if (!AgentNames.IsNamed(pick.Agent) || pick.Name.Length == 0 || pick.Field.Length == 0 || !IsItem(pick.Item))
        {
            throw new ArgumentException("a remembered pick names an agent, the name it asked for, a field and an item", nameof(pick));
        }

        if (!confirmed)
        {
            return this;
        }

        // A pick's key is agent, name and field, all matched exactly; the item is not part of it.
        // A new item under the same key replaces the old pick.
        var others = Picks
            .Where(held => !Same(held.Agent, pick.Agent)
                           || !Same(held.Name, pick.Name)
                           || !Same(held.Field, pick.Field))
            .ToList();
        // The room rule is the same as for answers: held answers plus the other picks must stay
        // below MaximumRemembered.
        Room(Answers.Count + others.Count);
        return this with { Picks = [.. others, pick with { Item = pick.Item.ToLowerInvariant() }] };
    }

    /// <summary>This store without one exact item key.</summary>
    public AgentRules Forgetting(RememberedAnswer answer)
    {
        ArgumentNullException.ThrowIfNull(answer);
        // Only the key fields of the argument matter, not its rule. When nothing matches, the
        // result is an equal copy.
        return this with
        {
            Answers = Answers.Where(held => !Same(held.Agent, answer.Agent)
                                            || !SameItem(held.Item, answer.Item)
                                            || !Same(held.Field, answer.Field)).ToList(),
        };
    }

    /// <summary>This store without one exact pick key.</summary>
    public AgentRules Forgetting(RememberedPick pick)
    {
        ArgumentNullException.ThrowIfNull(pick);
        // Matches on agent, name and field only, the same key Remembering replaces on.
        return this with
        {
            Picks = Picks.Where(held => !Same(held.Agent, pick.Agent)
                                        || !Same(held.Name, pick.Name)
                                        || !Same(held.Field, pick.Field)).ToList(),
        };
    }

    /// <summary>
    /// A remembered answer's key: a short hash of its agent, item and field.
    /// </summary>
    public static string KeyOf(RememberedAnswer answer)
    {
        ArgumentNullException.ThrowIfNull(answer);
        // The item is lowercased so answers differing only in item case share a key, agreeing with
        // SameItem. The "answer" and "pick" prefixes give the two kinds different hashed text.
        return Key($"answer\n{answer.Agent}\n{answer.Item.ToLowerInvariant()}\n{answer.Field}");
    }

    /// <summary>A remembered pick's key, as <see cref="KeyOf(RememberedAnswer)"/>.</summary>
    public static string KeyOf(RememberedPick pick)
    {
        ArgumentNullException.ThrowIfNull(pick);
        // The name is not lowercased, matching the ordinal comparison used for picks.
        return Key($"pick\n{pick.Agent}\n{pick.Name}\n{pick.Field}");
    }

    /// <summary>
    /// This store with an agent's own rule for a category, refusing anything that would let the
    /// agent receive the category without asking.
    /// </summary>
    /// <remarks>
    /// Refuses an Allow, and refuses removing the agent's rule when the settings rule allows the
    /// category and the agent's own rule was not already an Allow.
    /// </remarks>
    /// <exception cref="ArgumentException">The rule would give the agent what the person has not asked for.</exception>
    public AgentRules Narrowing(string agent, FieldCategory category, CategoryRule? rule)
    {
        // && binds tighter than ||, so this throws for Allow, or for a removal that would leave a
        // settings Allow in force. If settings allow the category and the agent holds Block,
        // removing it throws. If the agent holds no rule at all, RuleFor returns null, which is
        // not Allow, so the removal also throws. Under a settings Block, removal passes.
        if (rule == CategoryRule.Allow || rule is null && RuleFor(category) == CategoryRule.Allow && RuleFor(agent, category) != CategoryRule.Allow)
        {
            throw new ArgumentException($"that would give {agent} {FieldCategories.Shown(category)} without asking, which only the app's agent page sets, once you confirm it");
        }

        // With still registers the agent and rejects a category outside Ruled.
        return With(agent, category, rule);
    }

    /// <summary>This store without the agent's answer or pick under a key.</summary>
    /// <remarks>
    /// Blocks are refused: removing one may release more, so they are removed on the agent's
    /// page in the app.
    /// </remarks>
    /// <exception cref="ArgumentException">The key is a block's, or no answer or pick of this agent has it.</exception>
    public AgentRules ForgettingKey(string agent, string key)
    {
        ArgumentNullException.ThrowIfNull(agent);
        ArgumentNullException.ThrowIfNull(key);
        // Keys are compared ordinally against KeyOf's lowercase hex, so an uppercase key finds
        // nothing. Answers are searched before picks.
        if (Answers.FirstOrDefault(answer => Same(answer.Agent, agent) && Same(KeyOf(answer), key)) is { } answer)
        {
            // Any answer that is not Block is forgotten. A Block answer throws and stays, even
            // though a pick might share the key.
            return answer.Rule != CategoryRule.Block
                ? Forgetting(answer)
                : throw new ArgumentException($"{key} is an Always block, which is removed on {agent}'s page in the app, since removing it may release more");
        }

        // Reached only when no answer of this agent has the key. Otherwise it is the agent's first
        // pick with that key, or an exception.
        return Picks.FirstOrDefault(pick => Same(pick.Agent, agent) && Same(KeyOf(pick), key)) is { } pick
            ? Forgetting(pick)
            : throw new ArgumentException($"no answer kept for {agent} has the key {key}");
    }

    /// <summary>
    /// Keeps the first 12 lowercase hex characters, which are the first 6 bytes of SHA-256 over the
    /// UTF-8 text.
    /// </summary>
    private static string Key(string text) =>
        Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..12];

    /// <summary>Whether a connection label runs its agent's pane: a known agent's stored consent, a name only.</summary>
    public bool Runs(string label) =>
        AgentNames.IsNamed(label) && _agents.Any(agent => agent.Run && Same(agent.Name, label));

    /// <summary>This store with a known agent's pane consent set, added if unknown; never removed.</summary>
    /// <remarks>Throws when the name is not an agent's.</remarks>
    public AgentRules WithRun(string name, bool run)
    {
        // Known throws for an unnamed label and otherwise adds the agent with Run false. The
        // Select then sets Run on it, so consent can be given to a name not yet known.
        var rules = Known(name);
        return rules with
        {
            Agents = rules._agents
                .Select(agent => Same(agent.Name, name) ? agent with { Run = run } : agent)
                .ToList(),
        };
    }

    /// <summary>This store without one known agent's registration, rules, answers and picks.</summary>
    public AgentRules Without(string name) => this with
    {
        Agents = _agents.Where(agent => !Same(agent.Name, name)).ToList(),
        AgentCategories = AgentCategories.Where(own => !Same(own.Agent, name)).ToList(),
        Answers = Answers.Where(answer => !Same(answer.Agent, name)).ToList(),
        Picks = Picks.Where(pick => !Same(pick.Agent, name)).ToList(),
    };

    /// <summary>Value equality, so unchanged stores are detectable without rewriting them.</summary>
    /// <remarks>
    /// Every rule resolves for every category, so the record's meaning is its <see
    /// cref="FieldCategories.Ruled"/> rules: stored entries and absent rules that happen to
    /// resolve alike are the same record.
    /// </remarks>
    public bool Equals(AgentRules? other) =>
        other is not null
        && ShowsUsername == other.ShowsUsername
        && ShowsLinkedHosts == other.ShowsLinkedHosts
        && FieldCategories.Ruled.All(category =>
            RuleFor(category) == other.RuleFor(category))
        && _agents.SequenceEqual(other._agents)
        && AgentCategories.ToHashSet().SetEquals(other.AgentCategories)
        && Answers.SequenceEqual(other.Answers)
        && Picks.SequenceEqual(other.Picks);

    /// <summary>The count summary consistent with <see cref="Equals(AgentRules?)"/>, enough for hash collection use.</summary>
    public override int GetHashCode() => HashCode.Combine(ShowsUsername, ShowsLinkedHosts, _agents.Count, Answers.Count, Picks.Count);

    /// <summary>This store with the given agent rules, answers and picks in place of its own.</summary>
    internal AgentRules Read(
        IReadOnlyList<AgentCategoryRule> agentCategories,
        IReadOnlyList<RememberedAnswer> answers,
        IReadOnlyList<RememberedPick> picks) =>
        this with
        {
            AgentCategories = [.. agentCategories],
            Answers = [.. answers],
            Picks = [.. picks],
        };

    /// <summary>
    /// Used for agent, field and pick name: an exact, case-sensitive match.
    /// </summary>
    private static bool Same(string left, string right) => string.Equals(left, right, StringComparison.Ordinal);

    /// <summary>
    /// Used only for item ids, so hex digits match in either case.
    /// </summary>
    private static bool SameItem(string left, string right) => string.Equals(left, right, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Exactly 32 characters, each an ASCII hex digit of either case. A 31-character id, or one
    /// holding a 'g', fails.
    /// </summary>
    internal static bool IsItem(string item) => item.Length is 32 && item.All(char.IsAsciiHexDigit);

    private static void Unconfirmed(CategoryRule rule)
    {
        // Ask and Block pass, while Allow and any undefined enum value throw.
        if (rule is not (CategoryRule.Ask or CategoryRule.Block))
        {
            throw new ArgumentOutOfRangeException(nameof(rule), rule, "Allow is set only with the person's confirmation");
        }
    }

    private static void Ruled(FieldCategory category)
    {
        // Guards every settings or agent-rule write, so categories outside Ruled can never be
        // stored in Rules or AgentCategories.
        if (!FieldCategories.Ruled.Contains(category))
        {
            throw new ArgumentOutOfRangeException(nameof(category), category, "Settings sets no rule for this category");
        }
    }

    private static void Room(int count)
    {
        // The count is of entries kept before adding one, so throwing at 128 keeps the total at
        // 128 or fewer.
        if (count >= MaximumRemembered)
        {
            throw new InvalidOperationException($"qualelia remembers at most {MaximumRemembered} answers and picks");
        }
    }

    /// <summary>This store knowing the agent, adding it without run consent if unknown.</summary>
    private AgentRules Known(string name)
    {
        if (!AgentNames.IsNamed(name))
        {
            throw new ArgumentException("an agent's name is its bridge's --client-label", nameof(name));
        }

        // A known agent returns the same instance, keeping its Run consent.
        if (_agents.Any(agent => Same(agent.Name, name)))
        {
            return this;
        }

        // The new agent is appended last through the Agents setter, which enforces distinct names
        // and MaximumAgents.
        return this with
        {
            Agents = [.. _agents, new KnownAgent(name, false)],
        };
    }

    private AgentRules Set(FieldCategory category, CategoryRule rule)
    {
        Ruled(category);
        // Builds a new dictionary, because `with` copies only the reference and would otherwise
        // change the earlier record's Rules too.
        return this with
        {
            Rules = new(Rules) { [category] = rule },
        };
    }

    private AgentRules SetFor(string agent, FieldCategory category, CategoryRule? rule)
    {
        Ruled(category);
        // Rules are read from the record that Known returned, so a newly added agent is kept.
        var known = Known(agent);
        // Drops this agent's existing rule for the category. A non-null rule is appended last;
        // null leaves the rule removed.
        var others = known.AgentCategories.Where(own => !Same(own.Agent, agent) || own.Category != category).ToList();
        return known with
        {
            AgentCategories = rule is { } set ? [.. others, new AgentCategoryRule(agent, category, set)] : others,
        };
    }
}

/// <summary>Where a rule came from.</summary>
/// <remarks>
/// Remembered answers outrank agent rules, which outrank shared settings.
/// </remarks>
public enum RuleLevel
{
    /// <summary>The shared settings' rule for the category.</summary>
    Settings,

    /// <summary>The agent's own rule for the category.</summary>
    Agent,

    /// <summary>The agent's own exact answer for one item and field.</summary>
    Item,
}

/// <summary>The rule that governs a request and where it came from, English-free.</summary>
public readonly record struct DecidedRule(CategoryRule Rule, RuleLevel Level);
