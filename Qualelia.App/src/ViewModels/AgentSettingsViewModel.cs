/*
 * Shows and edits one agent's rules, as read from the authority: whether it may run, the rule it
 * holds for each field category and for all of them at once, and the answers and picks remembered
 * for it. Read pulls the rules and rebuilds every shown list, and it also clears them all when the
 * rules can't be read. Every gesture ends in Change, which sends a function over the rules to the
 * authority, shows the result and calls Read again. A change that would release values without
 * asking is held in Confirming as a Pending until ConfirmAllow makes it or CancelAllowCommand
 * drops it. Problem gates every command through HasRules, and Changing names the single open
 * detail area.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Agents;
using Qualelia.Core.Ipc;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Qualelia.App.ViewModels;

/// <summary>Settings › Agents: what one agent is allowed to do and what it is remembered to choose.</summary>
/// <remarks>
/// Whether the agent may run, the rule each kind of value is held under for it, and the answers and
/// picks remembered for it. Every change goes through the authority; a change that would release
/// values without asking is confirmed in place before it is made.
/// </remarks>
internal sealed partial class AgentSettingsViewModel : ObservableObject, IDisposable
{
    /// <summary>The choices that set every kind of value at once: follow the defaults, ask, or block.</summary>
    internal IReadOnlyList<RuleChoice> AskChoices { get; } =
    [
        new(kind: null, rule: null),
        new(kind: null, rule: CategoryRule.Ask),
        new(kind: null, rule: CategoryRule.Block)
    ];

    /// <summary>
    /// The only source of rules and the only path by which they change; this model never edits
    /// rules itself.
    /// </summary>
    private readonly AppAuthority _authority;
    /// <summary>
    /// Called after every attempted change, even a failed one, and after re-choosing the run
    /// setting already in force; it may be null.
    /// </summary>
    private readonly Action? _changed;
    /// <summary>
    /// Doubles as the run choices' action and as the Changing value that opens the run area, so
    /// ChangesRun compares against it.
    /// </summary>
    private const string _run = "run";
    private IReadOnlyList<SettingChoice> _runChoices = [];
    /// <summary>
    /// Null when nothing awaits confirmation; otherwise the change the confirm bar offers.
    /// </summary>
    private Pending? _confirming;
    private IReadOnlyList<KindRule> _kinds = [];
    private bool _varies;
    /// <summary>
    /// The dash is shown until rules are read, and again whenever they can't be read.
    /// </summary>
    private string asksHeld = "—";
    private IReadOnlyList<RememberedRow> _remembered = [];
    private string runSummary = "—";
    /// <summary>
    /// Empty means the last read succeeded; any text turns HasRules false and so disables every
    /// gesture.
    /// </summary>
    private string problem = string.Empty;

    /// <summary>
    /// Read runs last, so the commands built above see HasRules from the first read when Notify
    /// re-evaluates them.
    /// </summary>
    internal AgentSettingsViewModel(AppAuthority authority, string agent, string? title = null, Action? changed = null)
    {
        ArgumentNullException.ThrowIfNull(authority);
        ArgumentNullException.ThrowIfNull(agent);
        _authority = authority;
        _changed = changed;
        Agent = agent;
        // The title falls back to the agent id and is sanitized to at most 64 characters before it
        // appears in any sentence.
        Shown = EntryNameSanitizer.Sanitize(title ?? agent, 64).Text;
        AsksLabel = UseText.WhenAsks(Shown);
        // Both Choose overloads share one name and are picked by the command's generic argument.
        ChooseCommand = new RelayCommand<SettingChoice>(Choose, choice => choice is not null && HasRules);
        ChooseRuleCommand = new RelayCommand<RuleChoice>(Choose, choice => choice is not null && HasRules);
        ConfirmAllowCommand = new RelayCommand(ConfirmAllow);
        // Cancelling only drops the pending change and leaves the rules as they were.
        CancelAllowCommand = new RelayCommand(() => Confirming = null);
        RemoveCommand = new RelayCommand<RememberedRow>(Remove, row => row is not null && HasRules);
        Read();
    }

    internal string Agent { get; }
    internal string Shown { get; }

    /// <summary>The label the choices are announced under, naming the agent.</summary>
    internal string AsksLabel { get; }

    internal IReadOnlyList<SettingChoice> RunChoices
    {
        get => _runChoices;
        private set => SetProperty(ref _runChoices, value);
    }

    /// <summary>The words for what this agent holds across every kind of value.</summary>
    internal string AsksHeld
    {
        get => asksHeld;
        private set => SetProperty(ref asksHeld, value);
    }

    internal IReadOnlyList<KindRule> Kinds
    {
        get => _kinds;
        private set => SetProperty(ref _kinds, value);
    }

    /// <summary>Whether this agent is held otherwise in a kind of value than in some other.</summary>
    internal bool VariesByKind
    {
        get => _varies;
        private set => SetProperty(ref _varies, value);
    }

    /// <summary>Whether the per kind rules are open; they open on their own when the rules vary by kind.</summary>
    [ObservableProperty] internal partial bool PerKindOpen { get; set; }

    internal IReadOnlyList<RememberedRow> Remembered
    {
        get => _remembered;
        private set
        {
            // SetProperty returns true only when the reference changed, so the count properties
            // are raised only then.
            if (SetProperty(ref _remembered, value))
            {
                OnPropertyChanged(nameof(HasRemembered));
                OnPropertyChanged(nameof(RememberedCount));
            }
        }
    }

    internal bool HasRemembered => Remembered.Count > 0;

    /// <summary>The number Remembered held at, for the fold's disclosure button.</summary>
    internal string RememberedCount => Remembered.Count.ToString(CultureInfo.CurrentCulture);

    /// <summary>Whether Run is on, for the fold's disclosure button.</summary>
    internal string RunSummary
    {
        get => runSummary;
        private set => SetProperty(ref runSummary, value);
    }

    /// <summary>The one open detail area, whose value is its action, so choosing one shuts the other.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ChangesRun), nameof(ChangesAnswers))]
    internal partial string? Changing { get; private set; }

    internal bool ChangesRun => Changing == _run;
    internal bool ChangesAnswers => Changing == "answers";

    /// <summary>
    /// Toggles an area, so expanding the open one shuts it: with Changing at "run", Expand("run")
    /// gives null, and Expand("answers") switches to answers. A pending confirmation is dropped
    /// first so it can't be confirmed from another area.
    /// </summary>
    [RelayCommand] private void Expand(string? what)
    {
        Confirming = null;
        Changing = Changing == what ? null : what;
    }

    [RelayCommand] private void Done()
    {
        Confirming = null;
        Changing = null;
    }

    /// <summary>Why these settings can't be read, which asks for the vault to be unlocked instead.</summary>
    internal string Problem
    {
        get => problem;
        private set
        {
            // HasProblem and HasRules both derive from Problem, so both are raised with it.
            if (SetProperty(ref problem, value))
            {
                OnPropertyChanged(nameof(HasProblem));
                OnPropertyChanged(nameof(HasRules));
            }
        }
    }

    internal bool HasProblem => Problem.Length > 0;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMessage))]
    internal partial string Message { get; private set; } = string.Empty;

    internal bool HasMessage => Message.Length > 0;

    /// <summary>What one of this agent's gestures is asking be confirmed before it changes this agent's rules.</summary>
    private Pending? Confirming
    {
        get => _confirming;
        set
        {
            // The confirm bar's visibility, text and button label all derive from this one value.
            if (SetProperty(ref _confirming, value))
            {
                OnPropertyChanged(nameof(IsConfirming));
                OnPropertyChanged(nameof(ConfirmText));
                OnPropertyChanged(nameof(ConfirmAction));
            }
        }
    }

    internal bool IsConfirming => Confirming is not null;
    internal string ConfirmText => Confirming?.Text ?? string.Empty;
    internal string ConfirmAction => Confirming?.Action ?? string.Empty;

    internal IRelayCommand<SettingChoice> ChooseCommand { get; }
    internal IRelayCommand<RuleChoice> ChooseRuleCommand { get; }
    internal IRelayCommand ConfirmAllowCommand { get; }
    internal IRelayCommand CancelAllowCommand { get; }
    internal IRelayCommand<RememberedRow> RemoveCommand { get; }

    /// <summary>Whether there are rules to read, which gates every gesture.</summary>
    internal bool HasRules => !HasProblem;

    /// <summary>
    /// Holds nothing that needs releasing.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>Re-reads from the authority, for when the rules change outside these settings.</summary>
    internal void Refresh() => Read();

    /// <summary>
    /// On failure every list is emptied and the open area shut, so no gesture acts on stale rules;
    /// Notify then disables the commands.
    /// </summary>
    private void Read()
    {
        if (!_authority.TryRules(out var rules, out _))
        {
            Problem = "These settings can't be read while the vault is locked or its agent rules can't be read. Correct that, then open them again.";
            RunChoices = [];
            Kinds = [];
            AsksHeld = "—";
            Remembered = [];
            RunSummary = "—";
            Changing = null;
            Notify();
            return;
        }
        Problem = string.Empty;
        var runIsOn = rules.Runs(Agent);
        List<SettingChoice> run =
        [
            new(_run, "off", Strings.Off, !runIsOn),
            new(_run, "on", Strings.On, runIsOn)
        ];
        RunSummary = runIsOn ? Strings.On : Strings.Off;
        // The list is replaced only when it differs element by element under Equals, so an
        // unchanged read raises no change notice.
        if (!run.SequenceEqual(RunChoices)) RunChoices = run;

        ShowAsks(rules);

        // Answers come first, then picks, both filtered to this agent; each row carries a function
        // that removes its own answer or pick from whatever rules it is given. Any answer whose
        // rule isn't Automatic is labelled as blocked.
        List<RememberedRow> remembered = [];
        remembered.AddRange(rules.Answers.Where(answer => answer.Agent == Agent).Select(answer =>
            new RememberedRow(
                $"{(answer.Rule == CategoryRule.Allow ? "Always allowed" : "Always blocked")}: {Item(answer.Item)}, {Field(answer.Field)}",
                held => held.Forgetting(answer))));
        remembered.AddRange(rules.Picks.Where(pick => pick.Agent == Agent).Select(pick =>
            new RememberedRow(
                $"Always picked: {Item(pick.Item)}, {Field(pick.Field)}, when it asks for {DisplayTextSanitizer.Sanitize(pick.Name, DisplayTextSanitizer.MaximumLength).Text}",
                held => held.Forgetting(pick))));
        Remembered = remembered;
        // The answers area closes once the last remembered row is gone.
        if (ChangesAnswers && !HasRemembered) Changing = null;
        Notify();
    }

    /// <summary>
    /// Pairs each ruled category with its default rule and this agent's own rule, where null means
    /// the agent follows the default. Rows are rebuilt only when the number of categories changes;
    /// otherwise the existing rows and choices are updated in place.
    /// </summary>
    private void ShowAsks(AgentRules rules)
    {
        var kinds = FieldCategories.Ruled
            .Select(category => (category, every: rules.RuleFor(category), thisAgent: rules.RuleFor(Agent, category)))
            .ToList();
        if (Kinds.Count != kinds.Count)
        {
            List<KindRule> built = [];
            built.AddRange(kinds.Select(kind =>
                new KindRule(kind.category, Capitalized(FieldCategories.Shown(kind.category)))));
            Kinds = built;
        }
        // Zip pairs by position, so reused rows must stay in the order of FieldCategories.Ruled.
        foreach (var (kind, row) in kinds.Zip(Kinds))
        {
            foreach (var choice in row.Choices)
            {
                // The choice with no rule stands for following the default, so it shows the
                // default's words, marked as the default.
                choice.Words = choice.Rule is { } rule ? Words(rule) : Marked(kind.every);
                choice.IsChosen = choice.Rule == kind.thisAgent;
            }
            // Single requires exactly one choice in each row to match the agent's own rule, null
            // included.
            row.Held = row.Choices.Single(choice => choice.IsChosen).Words;
        }
        // The distinct default rules and the distinct agent rules across the categories; a list of
        // one means every category agrees.
        var whole = kinds.Select(kind => kind.every).Distinct().ToList();
        var chosen = kinds.Select(kind => kind.thisAgent).Distinct().ToList();
        foreach (var choice in AskChoices)
        {
            choice.Words = choice.Rule is { } rule ? Words(rule) : whole.Count == 1 ? Marked(whole[0]) : Strings.EachKindsDefault;
            // An all-kinds choice is marked only when every category holds the same rule for this
            // agent, that choice's rule.
            choice.IsChosen = chosen.Count == 1 && chosen[0] == choice.Rule;
        }
        var held = AskChoices.FirstOrDefault(choice => choice.IsChosen)?.Words;
        // Covers a shared rule that no all-kinds choice offers: if every category is Automatic,
        // nothing above is chosen and the words for Automatic are shown. With mixed rules such as
        // Ask, Ask and null, the varies-by-kind text is shown.
        AsksHeld = held ?? (chosen is [{ } only] ? Words(only) : Strings.VariesByKind);
        VariesByKind = chosen.Count > 1;
        // This only ever opens the per-kind rules; it never shuts them.
        if (VariesByKind) PerKindOpen = true;
    }

    /// <summary>The words of a default's rule, marked as the default.</summary>
    private static string Marked(CategoryRule every)
        => UseText.Default(Words(every));

    /// <summary>
    /// Any rule other than Automatic or Blocked reads as asking every time.
    /// </summary>
    private static string Words(CategoryRule rule) => rule switch
    {
        CategoryRule.Allow => Strings.AllowWithoutAsking,
        CategoryRule.Block => Strings.Block,
        _ => Strings.AskEveryTime
    };

    /// <summary>
    /// Can-execute depends on HasRules, which only Read changes, so this runs at the end of both
    /// paths through Read.
    /// </summary>
    private void Notify()
    {
        ChooseCommand.NotifyCanExecuteChanged();
        ChooseRuleCommand.NotifyCanExecuteChanged();
        RemoveCommand.NotifyCanExecuteChanged();
    }

    /// <summary>The name of the item an approval was given for.</summary>
    private string Item(string item) => _authority.ItemShown(item) ?? "an item no longer in this vault";

    /// <summary>The field an approval was given for, with an attachment's key shown as its name.</summary>
    private static string Field(string field) => field.StartsWith("attachment:", StringComparison.Ordinal)
        ? $"attachment {EntryNameSanitizer.Sanitize(field["attachment:".Length..], EntryNameSanitizer.MaximumLength).Text}"
        : EntryNameSanitizer.Sanitize(field, EntryNameSanitizer.MaximumLength).Text;

    /// <summary>A word as it opens a sentence.</summary>
    private static string Capitalized(string shown) => char.ToUpperInvariant(shown[0]) + shown[1..];

    /// <summary>Turns Run on or off; choosing what is already in force only reads the rules again.</summary>
    private void Choose(SettingChoice choice)
    {
        // A new choice is sent as a change; the choice already in force only re-reads the rules
        // and notifies.
        if (!choice.IsChosen) { Change(rules => rules.WithRun(Agent, choice.Word == "on"), choice.Word == "on" ? "Run is on. Each run is still asked." : "Run is off."); return; }
        Read();
        _changed?.Invoke();
    }

    private void Choose(RuleChoice choice)
    {
        // Reads the rules fresh instead of trusting what is shown, and does nothing if they can't
        // be read.
        if (!HasRules || !_authority.TryRules(out var rules, out _)) return;
        // A choice with no kind targets every ruled category.
        var kinds = choice.Kind is { } category ? [category] : FieldCategories.Ruled;
        // Choosing what every targeted category already holds changes nothing and drops any
        // pending confirmation.
        if (kinds.All(category => rules.RuleFor(Agent, category) == choice.Rule)) { Confirming = null; return; }
        if (choice.Kind is { } held) { ChooseForKind(rules, held, choice.Rule); return; }
        ChooseForEveryKind(rules, choice.Rule);
    }

    /// <summary>Sets every kind of value at once, confirming first where following the defaults releases any without asking.</summary>
    private void ChooseForEveryKind(AgentRules rules, CategoryRule? chosen)
    {
        // Ask or Block for every kind is applied straight away, folding With over each category;
        // only following the defaults may need confirming.
        if (chosen is { } given)
        {
            Confirming = null;
            Change(held => FieldCategories.Ruled.Aggregate(held, (each, category) => each.With(Agent, category, given)),
                given == CategoryRule.Block ? $"{Shown} is refused every kind of value without you being asked." : $"You're asked before {Shown} gets any value.");
            return;
        }
        // Worked example: if the default for a category is Automatic and the agent's own rule is
        // Ask, that category is released; if the agent has no rule of its own, it already follows
        // the default and is not released.
        var released = FieldCategories.Ruled.Where(category => ReleasesMore(rules, category)).ToList();
        Func<AgentRules, AgentRules> follow = held => FieldCategories.Ruled.Aggregate(held, (each, category) => each.With(Agent, category, null));
        var followed = $"{Shown} follows the defaults Settings › Agents sets.";
        // With nothing released, following the defaults applies without asking.
        if (released.Count == 0) { Confirming = null; Change(follow, followed); return; }
        // Clears any earlier result so it doesn't stand beside the confirmation.
        Message = string.Empty;
        // Following and Released are kept so that ConfirmAllow can tell whether the set released
        // has changed before the change is made.
        Confirming = new Pending($"{Shown} will receive every {Joined(released.Select(FieldCategories.One))} value without asking, as the defaults give every agent.",
            Strings.UseTheDefaults, follow, $"{followed} Each release is recorded in the log.", FieldCategories.Ruled, released);
    }

    /// <summary>Sets one field category's rule, confirming first where it would release values without asking.</summary>
    private void ChooseForKind(AgentRules rules, FieldCategory category, CategoryRule? chosen)
    {
        var shown = FieldCategories.Shown(category);
        // Allowing one kind always asks first; its Pending has no Following, so ConfirmAllow makes
        // it without re-checking.
        if (chosen == CategoryRule.Allow)
        {
            Message = string.Empty;
            Confirming = new Pending(AgentRules.AllowConfirmation(Shown, category), $"Allow {shown}", held => held.Allowing(Agent, category, true),
                $"{Shown} gets {shown} without asking. Each release is recorded in the log.");
            return;
        }
        // Following the default needs confirming only when it would release this kind beyond what
        // the agent now has.
        if (chosen is null && ReleasesMore(rules, category))
        {
            Message = string.Empty;
            Confirming = new Pending(AgentRules.AllowConfirmation(Shown, category), Strings.UseTheDefault, held => held.With(Agent, category, null),
                $"{Shown} gets {shown} without asking, as the default says. Each release is recorded in the log.", [category], [category]);
            return;
        }
        Confirming = null;
        // Every other case applies at once; a null that releases nothing more takes the
        // default-following message.
        Change(held => held.With(Agent, category, chosen), chosen switch
        {
            CategoryRule.Ask => $"You're asked before {Shown} gets {shown}.",
            CategoryRule.Block => $"{Shown} is refused {shown} without you being asked.",
            _ => $"{Shown} gets {shown} as the default says."
        });
    }

    /// <summary>Whether following the default releases more of this kind of value than this agent was given already.</summary>
    private bool ReleasesMore(AgentRules rules, FieldCategory category)
        => rules.RuleFor(category) == CategoryRule.Allow
            && rules.RuleFor(Agent, category) is { } own && own != CategoryRule.Allow;

    /// <summary>
    /// Joins names for a sentence: a, b and c gives "a, b and c", and a single name stands alone;
    /// the caller only passes a non-empty list, since it returns early when nothing is released.
    /// </summary>
    private static string Joined(IEnumerable<string> kinds)
    {
        var list = kinds.ToList();
        return list.Count == 1
            ? list[0]
            : $"{string.Join(", ", list.Slice(0, list.Count - 1))} and {list[^1]}";
    }

    /// <summary>Makes the change being confirmed, asking again first where what it releases has changed since.</summary>
    private void ConfirmAllow()
    {
        // For changes that follow defaults, the released categories are worked out again in Ruled
        // order and compared with those shown.
        var pending = Confirming;
        if (pending is null) return;
        if (pending.Following is { } kinds && _authority.TryRules(out var rules, out _)
            && !kinds.Where(category => ReleasesMore(rules, category)).SequenceEqual(pending.Released ?? []))
        {
            // If they differ, the chooser runs again and either shows a fresh confirmation or,
            // when nothing is released any more, applies the change directly.
            if (kinds.Count == 1) ChooseForKind(rules, kinds[0], null);
            else ChooseForEveryKind(rules, null);
            return;
        }
        Confirming = null;
        Change(pending.Change, pending.Made);
    }

    private void Remove(RememberedRow row)
    {
        // Forgetting applies without confirmation, since it releases nothing.
        Change(row.Forget, "Removed. qualelia decides the next request as if you had never answered.");
    }

    /// <summary>Runs one change through the authority and reads the rules back.</summary>
    private void Change(Func<AgentRules, AgentRules> change, string made)
    {
        // The authority applies the function to the current rules and reports whether they
        // changed, with a reason when they didn't.
        RulesChangeReply reply = _authority.ChangeRules(Agent, change);
        Message = reply.Changed ? made : $"Not changed: {reply.Reason}";
        // Reads back whether or not the change succeeded, so the view always mirrors the
        // authority.
        Read();
        _changed?.Invoke();
    }

    /// <summary>A change waiting to be confirmed within these settings.</summary>
    private sealed record Pending(string Text, string Action, Func<AgentRules, AgentRules> Change, string Made,
        IReadOnlyList<FieldCategory>? Following = null, IReadOnlyList<FieldCategory>? Released = null);
}
