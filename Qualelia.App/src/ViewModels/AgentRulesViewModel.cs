/*
 * Reads the agent rules from the authority, shows one row of Ask, Allow and Block choices per
 * field kind plus two switches, and sends every edit through ChangeRules before reading the rules
 * back. Withdrawing access is written at once, but granting it (picking Allow or turning a switch
 * on) is only staged in a pending Confirmation, which ConfirmGrantCommand applies and
 * CancelGrantCommand drops. Every write sets Message to the reply and then calls Read, so what is
 * shown is always what the authority holds rather than what was clicked. The smaller row types
 * declared after the view model only hold choices, words and flags for binding.
 */
using System.Collections.Immutable;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core.Agents;
using Qualelia.Core.Ipc;

namespace Qualelia.App.ViewModels;

/// <summary>
/// What an agent gets, and how its searches behave: the switches for the username and the hosts and references a
/// search returns, and, for every field kind, whether releasing one to an agent is asked about every time, allowed
/// or refused. What is stored is what an agent is answered.
/// </summary>
internal sealed partial class AgentRulesViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Passed as the first argument of every ChangeRules call this view model makes.
    /// </summary>
    private const string _everyAgent = "every agent";

    private readonly AppAuthority _authority;
    private IReadOnlyList<CategoryRow> _rows = [];
    /// <summary>
    /// The starting values are replaced by the stored ones when the constructor calls Read.
    /// </summary>
    private bool _showsUsername = true, _showsLinkedHosts;
    /// <summary>
    /// The grant waiting for the user's answer; null while nothing is being asked.
    /// </summary>
    private Confirmation? _confirming;

    internal AgentRulesViewModel(AppAuthority authority)
    {
        ArgumentNullException.ThrowIfNull(authority);
        _authority = authority;
        // Choices are disabled while Problem is set, and Read calls NotifyCanExecuteChanged each
        // time it sets Problem, so the buttons follow it.
        ChooseCommand = new RelayCommand<CategoryChoice>(choice => Choose(choice), choice => choice is not null && !HasProblem);
        ConfirmGrantCommand = new RelayCommand(Confirm);
        CancelGrantCommand = new RelayCommand(() => Confirming = null);
        Read();
    }

    /// <summary>Every field kind, in the order they are asked about.</summary>
    internal IReadOnlyList<CategoryRow> Rows
    {
        get => _rows;
        private set => SetProperty(ref _rows, value);
    }

    /// <summary>Whether a search answers the username alongside the name and its value.</summary>
    internal bool ShowsUsername
    {
        get => _showsUsername;
        set
        {
            // Turning the switch on leaves the field unchanged until the grant is confirmed.
            // Turning it off drops any pending grant and writes at once.
            if (value == _showsUsername) return;
            if (value)
                Ask(
                    nameof(ShowsUsername),
                    new Confirmation(
                        Strings.EveryAgentWillSeeEachItemsUsername,
                        Strings.ShowUsernamesToAgents,
                        Strings.TurnTheSwitchOffHereToStopIt,
                        rules => rules with { ShowsUsername = true },
                        "Agents see usernames again."));
            else
            {
                // Any pending confirmation is cleared, even one for another setting, so a later
                // Confirm can't apply a grant the user has moved away from.
                Confirming = null;
                Change(rules => rules with { ShowsUsername = false }, "Agents are asked before they get a username.");
            }
        }
    }

    /// <summary>Whether a search returns the hosts an item is linked to and the items that reference it.</summary>
    internal bool ShowsLinkedHosts
    {
        get => _showsLinkedHosts;
        set
        {
            if (value == _showsLinkedHosts) return;
            if (value)
                Ask(
                    nameof(ShowsLinkedHosts),
                    new Confirmation(
                        Strings.EveryAgentsSearchesWillShowHostsAndReferences,
                        Strings.ShowHostsAndReferencesToAgents,
                        Strings.TurnTheSwitchOffHereToStopIt,
                        rules => rules with { ShowsLinkedHosts = true },
                        "Agents' searches show hosts and references."));
            else
            {
                Confirming = null;
                Change(rules => rules with { ShowsLinkedHosts = false }, "Agents' searches no longer show hosts or references.");
            }
        }
    }

    /// <summary>Why none of this can be read or changed; empty when it can.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasProblem))]
    internal partial string Problem { get; private set; } = string.Empty;

    /// <summary>
    /// Raised along with Problem through the attribute above, as are IsIgnored and HasMessage
    /// below.
    /// </summary>
    internal bool HasProblem => Problem.Length > 0;

    /// <summary>The reason every value is being asked about; empty when the rules apply.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsIgnored))]
    internal partial string Ignored { get; private set; } = string.Empty;

    internal bool IsIgnored => Ignored.Length > 0;

    /// <summary>The outcome of the last change; empty while there is none to report.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMessage))]
    internal partial string Message { get; private set; } = string.Empty;

    internal bool HasMessage => Message.Length > 0;

    private Confirmation? Confirming
    {
        get => _confirming;
        set
        {
            // When the new value is equal to the old one, no change is raised for it or for the
            // four properties derived from it.
            if (!SetProperty(ref _confirming, value)) return;
            OnPropertyChanged(nameof(IsConfirming));
            OnPropertyChanged(nameof(ConfirmText));
            OnPropertyChanged(nameof(ConfirmAction));
            OnPropertyChanged(nameof(ConfirmCaption));
        }
    }

    internal bool IsConfirming => Confirming is not null;

    internal string ConfirmText => Confirming?.Text ?? string.Empty;

    internal string ConfirmAction => Confirming?.Action ?? string.Empty;

    internal string ConfirmCaption => Confirming?.Caption ?? string.Empty;

    internal IRelayCommand<CategoryChoice> ChooseCommand { get; }

    internal IRelayCommand ConfirmGrantCommand { get; }

    internal IRelayCommand CancelGrantCommand { get; }

    public void Dispose()
    {
    }

    internal void Refresh() => Read();

    private void Read()
    {
        // When the rules can't be read at all, the rows are emptied and Problem disables every
        // choice.
        if (!_authority.TryRules(out var rules, out var unreadable))
        {
            Problem = "These rules can't be read or changed while the vault is locked or its agent rules can't be read. Correct that, then open Settings again.";
            Ignored = string.Empty;
            Rows = [];
            ChooseCommand.NotifyCanExecuteChanged();

            return;
        }

        Problem = string.Empty;
        // A non-null unreadable means the rules were read but part of them couldn't be, and it is
        // shown with its first letter raised, so "x is damaged" becomes "X is damaged. Until
        // then…".
        Ignored = unreadable is null ? string.Empty : $"{char.ToUpperInvariant(unreadable[0])}{unreadable[1..]}. Until then every value is asked about and no agent may run commands.";
        // The fields are set directly rather than through the setters, so loading a stored true
        // raises a change without staging a confirmation.
        SetProperty(ref _showsUsername, rules.ShowsUsername, nameof(ShowsUsername));
        SetProperty(ref _showsLinkedHosts, rules.ShowsLinkedHosts, nameof(ShowsLinkedHosts));

        // One row per kind, in the order FieldCategories.Ruled gives them.
        var rows = FieldCategories.Ruled.Select(category => Row(category, rules.RuleFor(category))).ToList();

        // The rows are replaced only when their count or one of their choices differs.
        if (rows.Count != Rows.Count || !rows.Zip(Rows).All(pair => pair.First.Choices.SequenceEqual(pair.Second.Choices)))
            Rows = rows;
        ChooseCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Exactly one of the three choices is marked chosen, the one equal to the rule held. The shown
    /// name gets its first letter raised, as in Read.
    /// </summary>
    private static CategoryRow Row(FieldCategory category, CategoryRule held)
    {
        var shown = FieldCategories.Shown(category);
        var name = $"{char.ToUpperInvariant(shown[0])}{shown[1..]}";

        return new CategoryRow(
            category,
            name,
            [
                new CategoryChoice(category, CategoryRule.Ask, Strings.Ask, held == CategoryRule.Ask),
                new CategoryChoice(category, CategoryRule.Allow, Strings.Allow, held == CategoryRule.Allow),
                new CategoryChoice(category, CategoryRule.Block, Strings.Block, held == CategoryRule.Block),
            ]);
    }

    private void Choose(CategoryChoice choice)
    {
        // Picking the choice already in effect writes nothing and only closes any pending
        // question.
        if (choice.IsChosen)
        {
            Confirming = null;

            return;
        }

        // Allow is only staged. The old Message is cleared so a previous outcome isn't shown
        // beside the new question.
        if (choice.Rule == CategoryRule.Allow)
        {
            var shown = FieldCategories.Shown(choice.Category);
            Message = string.Empty;
            Confirming = new Confirmation(
                AgentRules.AllowConfirmation(choice.Category),
                $"Allow {shown}",
                Strings.EachReleaseIsRecordedInTheLogAndYouCanSetAskAgainHere,
                rules => rules.Allowing(choice.Category, true),
                $"Every agent gets {shown} without asking. Each release is recorded in the log.");

            return;
        }

        // Ask and Block take access away, so they are written without confirmation. Block and Ask
        // each get their own outcome text.
        Confirming = null;
        var shownCategory = FieldCategories.Shown(choice.Category);
        Change(
            rules => rules.With(choice.Category, choice.Rule),
            choice.Rule == CategoryRule.Block
                ? $"Agents are refused {shownCategory} without you being asked."
                : $"You're asked before an agent gets {shownCategory}.");
    }

    private void Ask(string property, Confirmation confirmation)
    {
        Message = string.Empty;
        Confirming = confirmation;
        // The property's value hasn't changed, but raising the notification makes a bound switch
        // read the stored value again and go back off until the grant is confirmed.
        OnPropertyChanged(property);
    }

    private void Confirm()
    {
        // Nothing happens when no grant is pending.
        if (Confirming is not Confirmation confirmation) return;

        // The question is closed before the write, so it is gone whether the change succeeds or
        // fails.
        Confirming = null;
        Change(confirmation.Change, confirmation.Made);
    }

    private void Change(Func<AgentRules, AgentRules> change, string made)
    {
        // On success the Message is the made text of the change. On failure it is "Not changed:"
        // followed by the reply's reason. Read runs either way, so a refused change leaves the
        // stored choice shown.
        var reply = _authority.ChangeRules(_everyAgent, change);
        Message = reply.Changed ? made : $"Not changed: {reply.Reason}";
        Read();
    }

    /// <summary>
    /// Text, Action and Caption feed ConfirmText, ConfirmAction and ConfirmCaption. Change is the
    /// edit applied on confirmation, and Made is the Message shown if it succeeds.
    /// </summary>
    private sealed record Confirmation(string Text, string Action, string Caption, Func<AgentRules, AgentRules> Change, string Made);
}

/// <summary>One value a setting can take, the words that describe it, and whether it is the one in effect.</summary>
internal sealed record SettingChoice(string Setting, string Word, string Words, bool IsChosen);

/// <summary>One rule a field kind can be given; without a rule, the kind follows the default.</summary>
internal sealed partial class RuleChoice : ObservableObject
{
    /// <summary>
    /// A null rule is the choice to leave the kind on the default.
    /// </summary>
    internal RuleChoice(FieldCategory? kind, CategoryRule? rule)
    {
        Kind = kind;
        Rule = rule;
    }

    internal FieldCategory? Kind { get; }

    internal CategoryRule? Rule { get; }

    [ObservableProperty]
    internal partial string Words { get; set; } = string.Empty;

    [ObservableProperty]
    internal partial bool IsChosen { get; set; }
}

/// <summary>A field kind, its name, and the rules it can be given.</summary>
internal sealed partial class KindRule : ObservableObject
{
    internal KindRule(FieldCategory category, string name)
    {
        Category = category;
        Name = name;
        // The first choice carries no rule, so each kind offers four choices: the default, then
        // Ask, Allow and Block.
        Choices =
        [
            new RuleChoice(category, null),
            new RuleChoice(category, CategoryRule.Ask),
            new RuleChoice(category, CategoryRule.Allow),
            new RuleChoice(category, CategoryRule.Block),
        ];
    }

    internal FieldCategory Category { get; }

    internal string Name { get; }

    internal IReadOnlyList<RuleChoice> Choices { get; }

    /// <summary>
    /// Settable and raises change notifications; nothing in this view model assigns it.
    /// </summary>
    [ObservableProperty]
    internal partial string Held { get; set; } = string.Empty;
}

/// <summary>A remembered decision as shown, and the change that forgets it.</summary>
internal sealed record RememberedRow(string Text, Func<AgentRules, AgentRules> Forget);
