/*
 * The Agents screen: the AI tools found on this computer and the agents attached to the vault now,
 * listed under their headings (still looking, connected, found); one opened shows its own
 * settings (AgentSettingsViewModel) in place of the list. The rules every agent shares are the
 * AgentRulesViewModel beside the list. Connect writes qualelia's server entry into a tool's
 * configuration (or runs its own command), Repair writes it again, Disconnect takes it out, each
 * through the Core's McpClientSetup, and the list is read again. The Connect sheet lists the
 * tools to connect and the entry to copy by hand; the requests waiting for an answer are listed
 * with Show the Prompt. While the screen shows, it reads who is attached and what waits every two
 * seconds.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Resources;
using Qualelia.App.Session;
using Qualelia.Core.Clients;
using Qualelia.Core.Processes;

namespace Qualelia.App.ViewModels;

/// <summary>One request waiting for the person's answer, as the Agents screen lists it.</summary>
internal sealed record WaitingRow(string AgentName, string Summary, string TimeText);

/// <summary>The Agents screen.</summary>
internal sealed partial class AgentActivityViewModel : ObservableObject, IDisposable
{
    private readonly AppAuthority _authority;
    private readonly ClipboardCountdown? _clipboard;
    private readonly McpClientMachine _machine;
    private readonly IProcessRunner _runner;
    private readonly Func<McpBridgeTargetResult> _bridge;
    private readonly Action? _openActivity;
    private readonly TimeProvider _clock;
    private readonly Dictionary<string, AgentRow> _rows = new(StringComparer.Ordinal);
    private IReadOnlyList<McpToolFinding> _found = [];
    private ITimer? _ticks;

    /// <param name="bridge">Where the command the tools' entries start is, found when a tool is connected.</param>
    /// <param name="openActivity">Shows the activity log.</param>
    internal AgentActivityViewModel(AppAuthority authority, ClipboardCountdown? clipboard, McpClientMachine machine, IProcessRunner runner,
        Func<McpBridgeTargetResult> bridge, Action? openActivity = null, TimeProvider? clock = null)
    {
        ArgumentNullException.ThrowIfNull(authority);
        _authority = authority;
        _clipboard = clipboard;
        _machine = machine;
        _runner = runner;
        _bridge = bridge;
        _openActivity = openActivity;
        _clock = clock ?? TimeProvider.System;
        Rules = new AgentRulesViewModel(authority);
        Items.Add(AgentListHeading.Looking);
    }

    /// <summary>The rules every agent shares.</summary>
    internal AgentRulesViewModel Rules { get; }

    /// <summary>The list: headings, and a row per tool or agent under them.</summary>
    internal ObservableCollection<object> Items { get; } = [];

    /// <summary>The tools found on this computer.</summary>
    internal IReadOnlyList<AgentRow> Found => [.. _rows.Values.Where(row => row.Tool is not null)];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNone))]
    internal partial bool IsLooking { get; private set; } = true;

    /// <summary>Whether the looking is done and found nothing, nor is any agent attached.</summary>
    internal bool HasNone => !IsLooking && _rows.Count == 0;

    /// <summary>The row opened, whose settings show in place of the list.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOpened))]
    internal partial AgentRow? Selected { get; set; }

    internal bool IsOpened => Selected is { IsOpen: true };

    /// <summary>The Connect sheet, while it is open.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSheet))]
    internal partial ConnectSheetViewModel? Sheet { get; private set; }

    internal bool HasSheet => Sheet is not null;

    /// <summary>Whether no tool found can be connected here, so the setup prompt is what there is to offer.</summary>
    internal bool OffersSetupPrompt => !IsLooking && !Found.Any(row => row.OffersConnect);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasWaiting))]
    internal partial IReadOnlyList<WaitingRow> Waiting { get; private set; } = [];

    internal bool HasWaiting => Waiting.Count > 0;

    /// <summary>What the last Connect, Repair or Disconnect came to.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    internal partial string? Message { get; private set; }

    internal bool HasMessage => Message is not null;

    /// <summary>Looks for the tools on this computer and reads who is attached, then lists them.</summary>
    internal async Task LookAsync(CancellationToken cancellationToken = default)
    {
        IsLooking = true;
        List();
        _found = await McpToolSurvey.LookAsync(_machine, _runner, cancellationToken).ConfigureAwait(true);
        IsLooking = false;
        Refresh();
    }

    /// <summary>Reads who is attached and what is waiting again, and the open settings.</summary>
    internal void Refresh()
    {
        var now = _clock.GetUtcNow();
        var clients = _authority.Clients.Select(client => client.Client).OfType<Qualelia.Core.Ipc.AttachClient>().ToList();
        var cards = _found.Select(finding => new McpClientCard(finding.Tool.Id, finding.Tool.Id, finding.Tool.Id, "tool",
                ClientStatus.Idle, clients.Count(client => client.Label == finding.Tool.Id), null, false)
            {
                Tool = finding.Tool, Presence = finding.Presence, Launch = finding.Reading?.Launch!,
            })
            .Concat(clients.Where(client => !_found.Any(finding => finding.Tool.Id == client.Label))
                .GroupBy(client => client.Label ?? client.Name)
                .Select(group => new McpClientCard(group.Key, group.First().Name, group.First().Label!, "agent", ClientStatus.Connected, group.Count(), now, false)))
            .ToList();
        foreach (var card in cards)
        {
            if (_rows.TryGetValue(card.Key, out var row))
                row.Update(card, now);
            else
                _rows[card.Key] = new AgentRow(card, now, opened => new AgentSettingsViewModel(_authority, opened.Label!, opened.Title, Rules.Refresh));
        }

        foreach (var gone in _rows.Keys.Except(cards.Select(card => card.Key)).ToList())
        {
            _rows[gone].Dispose();
            _rows.Remove(gone);
        }

        Selected?.ReadSettings();
        Rules.Refresh();
        Waiting = [.. _authority.Activity.Waiting.Select(waiting => new WaitingRow(waiting.Prompt.Label ?? waiting.Prompt.Client,
            $"{waiting.Prompt.Field} of {waiting.Prompt.ItemTitle}", "waits " + (int)waiting.Remaining.TotalSeconds + " s"))];
        List();
    }

    /// <summary>Reads again every two seconds while <paramref name="shown"/>, on the UI thread.</summary>
    internal void Watch(bool shown)
    {
        _ticks?.Dispose();
        _ticks = shown ? _clock.CreateTimer(_ => Notifications.UiThread.Post(Refresh), null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2)) : null;
    }

    /// <summary>Opens a row: its settings show in place of the list.</summary>
    internal void Open(AgentRow row)
    {
        ArgumentNullException.ThrowIfNull(row);
        if (Selected is { } open && !ReferenceEquals(open, row))
            open.IsOpen = false;
        row.IsOpen = true;
        Selected = row;
        OnPropertyChanged(nameof(IsOpened));
    }

    /// <summary>Back to the list.</summary>
    [RelayCommand]
    private void BackToList()
    {
        if (Selected is { } open)
            open.IsOpen = false;
        Selected = null;
    }

    [RelayCommand]
    private void Connect(AgentRow? row) => SetUp(row ?? Selected, McpSetupAction.Connect);

    /// <summary>Writes qualelia's entry again, over one that was changed.</summary>
    [RelayCommand]
    private void Repair(AgentRow? row) => SetUp(row ?? Selected, McpSetupAction.Connect);

    [RelayCommand]
    private void Disconnect(AgentRow? row) => SetUp(row ?? Selected, McpSetupAction.Remove);

    /// <summary>The Connect button of a tool the sheet lists.</summary>
    [RelayCommand]
    private void ConnectFoundTool(AgentRow? row)
    {
        SetUp(row, McpSetupAction.Connect);
        Sheet = null;
    }

    [RelayCommand]
    private void StartConnect() => Sheet = new ConnectSheetViewModel(Found, row => ConnectFoundTool(row), _clipboard!, (_, _) => { },
        offersSetupPrompt: OffersSetupPrompt);

    [RelayCommand]
    private void CloseSheet() => Sheet = null;

    [RelayCommand]
    private async Task CopySetupPrompt()
    {
        if (_clipboard is not null)
            await _clipboard.CopyPlainAsync(ConnectSheetViewModel.SetupPrompt, Strings.SetupPromptCopied);
    }

    [RelayCommand]
    private void ShowPrompt(WaitingRow? waiting) => _authority.ShowPrompt();

    [RelayCommand]
    private void OpenActivity() => _openActivity?.Invoke();

    private void SetUp(AgentRow? row, McpSetupAction action)
    {
        if (row?.Tool is not { } tool)
            return;
        var detection = McpClientSetup.Detect(tool, _machine, _runner);
        McpSetupPlan? plan = null;
        string? error = null;
        if (action == McpSetupAction.Remove)
        {
            plan = McpClientSetup.Remove(tool, detection, McpClientConfig.Read(tool, _machine));
        }
        else if (_bridge() is var bridge && bridge is not { Target: { } target })
        {
            error = bridge.Error;
        }
        else if (!McpClientSetup.TryConnect(tool, detection,
            new McpServerRegistration(target.Server.Path, [.. target.Server.Arguments, "mcp", "--client-label", tool.Id]), target.Link, out plan, out var refused))
        {
            error = refused;
        }

        var result = plan is null ? null : McpClientSetup.Apply(plan, _runner);
        Message = error ?? (result?.Status == McpSetupStatus.Done
            ? $"{row.Title} {(action == McpSetupAction.Remove ? "no longer reaches qualelia" : "reaches qualelia now")}. Restart it if it is running."
            : $"{row.Title} was not changed: {result?.Said ?? result?.Status.ToString()}");
        _found = [.. _found.Select(finding => finding.Tool.Id == tool.Id
            ? finding with { Reading = McpClientConfig.Read(tool, _machine) } : finding)];
        Refresh();
    }

    /// <summary>Lists the rows under their headings; a list that reads the same is left as it is.</summary>
    private void List()
    {
        var items = new List<object>();
        if (IsLooking)
            items.Add(AgentListHeading.Looking);
        var rows = _rows.Values.OrderBy(row => row.Title, StringComparer.CurrentCultureIgnoreCase).ToList();
        var connected = rows.Where(row => row.IsConnected).ToList();
        if (connected.Count > 0)
            items.Add(AgentListHeading.Connected);
        items.AddRange(connected);
        var found = rows.Except(connected).ToList();
        if (found.Count > 0)
            items.Add(AgentListHeading.Found);
        items.AddRange(found);
        if (!items.SequenceEqual(Items))
        {
            Items.Clear();
            items.ForEach(Items.Add);
        }

        OnPropertyChanged(nameof(Found));
        OnPropertyChanged(nameof(HasNone));
        OnPropertyChanged(nameof(OffersSetupPrompt));
    }

    public void Dispose()
    {
        Watch(false);
        foreach (var row in _rows.Values)
            row.Dispose();
        Rules.Dispose();
    }
}
