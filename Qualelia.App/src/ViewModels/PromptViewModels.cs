/*
 * Builds the view models behind two approval prompts, and a lookup that sets apart vault entries
 * sharing a name. RunApprovalViewModel turns a RunPrompt into display strings, all computed once
 * in its constructor. SaveValueViewModel owns a secret field backed by a clipboard countdown, plus
 * two commands that generate a value. Allow is gated on a value being present and, when an
 * existing value is being replaced, on an explicit confirmation; the field and the countdown are
 * disposed together. SameNameTells is built once from the vault entries and is then only queried,
 * by entry name or by id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Qualelia.App.Clipboard;
using Qualelia.Core;
using Qualelia.Core.Approval;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Qualelia.App.ViewModels;

internal sealed class RunApprovalViewModel : PromptViewModel
{
    /// <summary>
    /// Commands longer than this keep 23 characters plus an ellipsis, so the shown text is exactly
    /// 24 characters.
    /// </summary>
    internal const int CommandLength = 24;

    internal string Tool { get; } = "qualelia.run";
    internal string Warning { get; } = "Allow only a command you would run yourself.";

    /// <summary>
    /// The null-conditional keeps a null prompt from throwing while the base call is evaluated, so
    /// the check below raises ArgumentNullException.
    /// </summary>
    internal RunApprovalViewModel(RunPrompt prompt) : base(prompt?.Identity)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        Title = "Let " + Agent + " run this command?";
        Profile = prompt.Profile;
        Client = prompt.Client;
        Label = prompt.Label ?? "none configured";
        Program = prompt.Program;
        Command = prompt.Command;
        Directory = prompt.Directory;
        var rows = new List<RunVariableRow>();
        // A password field shows only its entry; any other field is appended, so entry "db" with
        // field "token" shows "db · token". The comparison is ordinal, so "Password" counts as
        // another field.
        rows.AddRange(prompt.Variables.Select(static variable => new RunVariableRow(
            variable.Name,
            string.Equals(variable.Field, "password", StringComparison.Ordinal)
                ? variable.Entry
                : variable.Entry + " · " + variable.Field,
            variable.ChangesHowProgramsStart)));
        Variables = new ObservableCollection<RunVariableRow>(rows);
        // For example: "A from db, B from db · token".
        Sources = string.Join(", ", Variables.Select(static variable => variable.Name + " from " + variable.Source));
        var startChanging = Variables.Where(static variable => variable.ChangesHowProgramsStart)
            .Select(static variable => variable.Name).ToList();
        // The wording agrees in number: none gives an empty string, A alone gives "A changes how
        // programs start.", and A and B give "A, B change how programs start."
        StartWarning = startChanging switch
        {
            [] => string.Empty,
            [var one] => one + " changes how programs start.",
            _ => string.Join(", ", startChanging) + " change how programs start.",
        };
        Named = ShortCommand(prompt.Command);
        Values = CountOfValues(Variables.Count);
        Reason = prompt.Reason;
        // Scrubbed and Truncation stay empty when the text arrived intact, and both are passed to
        // Says and NoteOn.
        Scrubbed = prompt.ReasonWasAltered
            ? "The reason is not what the agent sent: it was scrubbed."
            : string.Empty;
        Truncation = prompt.ReasonWasTruncated
            ? "Cut short: the full text is hashed in the audit log."
            : string.Empty;
    }

    internal string Title { get; }
    protected override string Asks => Title;
    internal string Profile { get; }
    internal string Client { get; }
    internal string Label { get; }
    internal string Program { get; }
    internal string Command { get; }
    internal string Directory { get; }
    internal IReadOnlyList<RunVariableRow> Variables { get; }
    internal string Sources { get; }
    internal string StartWarning { get; }
    internal string Reason { get; }
    internal string SaysLabel => ApprovalViewModel.Says(Agent, Scrubbed, Truncation);
    internal string QuoteNote => ApprovalViewModel.NoteOn(Scrubbed, Truncation);
    internal string Quoted => ApprovalViewModel.Quote(Reason);
    internal string Scrubbed { get; }
    internal string Truncation { get; }
    internal string Named { get; }
    internal string Values { get; }
    /// <summary>
    /// One variable with the command "make deploy" reads "make deploy gets 1 value in its
    /// environment; qualelia removes it from its output." Zero variables reads "no values" with
    /// "them".
    /// </summary>
    internal string Consequence =>
        $"{Named} gets {Values} in its environment; qualelia removes {(Variables.Count == 1 ? "it" : "them")} from its output.";

    /// <summary>
    /// A 30-character command shows its first 23 characters followed by "…".
    /// </summary>
    internal static string ShortCommand(string command) =>
        command.Length <= CommandLength
            ? command
            : string.Concat(command.AsSpan(0, CommandLength - 1), "…");

    /// <summary>
    /// The invariant culture keeps the number's formatting the same whatever the current culture
    /// is.
    /// </summary>
    internal static string CountOfValues(int count) => count switch
    {
        0 => "no values",
        1 => "1 value",
        _ => string.Create(CultureInfo.InvariantCulture, $"{count} values"),
    };
}


internal sealed partial class SaveValueViewModel : PromptViewModel, IDisposable
{
    private readonly ClipboardCountdown _clipboard;
    private readonly string _itemTitle;

    internal string Tool { get; } = "qualelia.request_save";

    internal SaveValueViewModel(SavePrompt prompt, IAppClipboard clipboard, TimeProvider clock) : base(prompt?.Identity)
    {
        ArgumentNullException.ThrowIfNull(prompt);
        _clipboard = new ClipboardCountdown(clipboard, clock);
        Value = new SecretField(_clipboard);
        // Any property change on the field calls Refresh.
        Value.PropertyChanged += (_, _) => Refresh();
        // Both generate commands are disabled once the prompt is answered; OnAllowsChanged
        // re-raises their CanExecute.
        GenerateCommand = new RelayCommand(() => Value.Generate(SecretRecipe.Default), () => !IsAnswered);
        GeneratePassphraseCommand = new RelayCommand(
            () => Value.Generate(SecretRecipe.For(PassphraseRecipe.Default)), () => !IsAnswered);
        Client = prompt.Client;
        Label = prompt.Label ?? "none configured";
        Where = prompt.Where;
        _itemTitle = prompt.ItemTitle;
        Field = prompt.Field;
        Replaces = prompt.Replaces;
        Reason = prompt.Reason;
        Scrubbed = prompt.WasAltered
            ? "The place or the reason is not what the agent sent: it was scrubbed."
            : string.Empty;
        Truncation = prompt.ReasonWasTruncated
            ? "Cut short: the full text is hashed in the audit log."
            : string.Empty;
        // Replacing takes precedence over creating. A created item is described as the project's
        // own when ForProject is set, and otherwise the field is added to an existing item.
        Placement = prompt.Replaces
            ? $"Replaces {Field} at {Where}. The old value stays in the item's history."
            : prompt.Creates
                ? prompt.ForProject
                    ? $"Creates {Where}'s item and saves {Field} there."
                    : $"Creates the item {Where} and saves {Field} there."
                : $"Adds {Field} to {Where}.";
    }

    internal SecretField Value { get; }
    internal RelayCommand GenerateCommand { get; }
    internal RelayCommand GeneratePassphraseCommand { get; }
    [ObservableProperty] internal partial bool ConfirmsReplace { get; set; }
    internal bool Replaces { get; }
    internal string Client { get; }
    internal string Label { get; }
    internal string Where { get; }
    internal string Field { get; }
    internal string Placement { get; }
    internal string Reason { get; }
    internal string Scrubbed { get; }
    internal string Truncation { get; }
    internal string Item => InVault(_itemTitle);
    internal string NeverReceives => Agent + " never receives what you type here.";
    internal string SaysLabel => ApprovalViewModel.Says(Agent, Scrubbed, Truncation);
    internal string QuoteNote => ApprovalViewModel.NoteOn(Scrubbed, Truncation);
    internal string Quoted => ApprovalViewModel.Quote(Reason);
    protected override string Asks => $"Save a new value for {Field}, in {_itemTitle}?";
    /// <summary>
    /// Allow needs a value, and when replacing, also the ticked confirmation.
    /// </summary>
    protected override bool CanAllow => Value.HasValue && (!Replaces || ConfirmsReplace);

    protected override void OnAllowsChanged()
    {
        GenerateCommand.NotifyCanExecuteChanged();
        GeneratePassphraseCommand.NotifyCanExecuteChanged();
    }

    internal string Composed() => Value.Compose();

    public void Dispose()
    {
        // The field is disposed before the countdown it was built on.
        Value.Dispose();
        _clipboard.Dispose();
    }

    /// <summary>
    /// This is the generated hook for ConfirmsReplace, so ticking the box calls Refresh.
    /// </summary>
    partial void OnConfirmsReplaceChanged(bool value) => Refresh();
}
