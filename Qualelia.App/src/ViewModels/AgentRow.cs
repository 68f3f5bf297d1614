/*
 * Keeps one agents-list row in step with an McpClientCard and the time of the latest tick. The
 * constructor fixes the row's identity once: Key, Label, Title, Initials and Named. It then runs
 * Update, which every later tick also calls. Update replaces the card and the clock, and it raises
 * change notices for the action offers only when the presence really changed. It also rebuilds the
 * sessions, status and detail text. ReadReach is called on its own with the chosen vault to fill
 * Reach and ReachSummary. The settings view model is built through the supplied delegate the first
 * time a named row is opened, and the row disposes it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.Core.Agents;
using Qualelia.Core.Clients;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One line of the list: a placed agent if it has a name, a tool if someone
/// connected, an agent somewhere else on the computer. A row only offers what it can do.
/// </summary>
internal sealed partial class AgentRow : ObservableObject, System.IDisposable
{
    /// <summary>
    /// Called at most once, on the first opening of a row that has settings, and it is handed this
    /// row.
    /// </summary>
    private readonly System.Func<AgentRow, AgentSettingsViewModel> _openSettings;

    // What the row says depends on the time it says it.
    private McpClientCard _card;
    /// <summary>
    /// Set by Update before the sessions and status text are built, so every "ago" in one tick is
    /// measured from the same moment.
    /// </summary>
    private System.DateTimeOffset _now;
    private bool _isOpen;
    /// <summary>
    /// Stays null until the first opening. Closing the row keeps it, so reopening reuses the same
    /// instance.
    /// </summary>
    private AgentSettingsViewModel? _settings;

    internal AgentRow(
        McpClientCard card,
        System.DateTimeOffset now,
        System.Func<AgentRow, AgentSettingsViewModel> openSettings)
    {
        System.ArgumentNullException.ThrowIfNull(card);
        System.ArgumentNullException.ThrowIfNull(openSettings);

        _card = card;
        _now = now;
        _openSettings = openSettings;
        Key = card.Key;

        // Fixed for the row's lifetime. A row without a name can never open settings, and its
        // status is only the "No name" line.
        HasSettings = AgentNames.IsNamed(card.Label);
        Label = HasSettings ? card.Label : null;

        // The tool's own name is what the row says.
        Title = card.Tool?.DisplayName
                ?? McpClientCatalog.Find(card.Name)?.DisplayName
                ?? card.Label ?? card.Name;
        // For example, "my-tool" gives "mt" and "Tool" gives "to".
        Initials = InitialsOf(Title);

        // A name the tool already says is left out — twice over reads as the
        // same thing said twice.
        Named = Label is { } label
                && !System.String.Equals(label, card.Tool?.Id
                                              ?? McpClientCatalog.Find(card.Name)?.Id, System.StringComparison.Ordinal)
                && !System.String.Equals(label, Title, System.StringComparison.Ordinal)
            ? label
            : string.Empty;

        // _card is already this card, so the presence counts as unchanged and no offer notices
        // fire. The status, sessions and liveness are still filled before the row is first shown.
        Update(card, now);
    }

    internal string Key { get; }
    internal string? Label { get; }
    internal string Title { get; }

    /// <summary>
    /// The agent's own word for itself, set apart from the tool it runs on —
    /// there isn't one worth saying when the label <i>is</i> the tool's name.
    /// </summary>
    internal string Named { get; }

    /// <summary>Whether there is a name set apart from the tool under it at all.</summary>
    internal bool HasNamed => Named.Length > 0;
    internal string Initials { get; }
    internal string GivenName => _card.Name;

    [ObservableProperty]
    internal partial string Status { get; private set; } = string.Empty;

    /// <summary>
    /// Why the tool isn't connected, in its presence's own words —
    /// <see langword="null"/> when there is nothing to say.
    /// </summary>
    [ObservableProperty]
    internal partial string? StatusDetail { get; private set; }

    /// <summary>A tool is connected, or has a connection open now.</summary>
    [ObservableProperty]
    internal partial bool IsLive { get; private set; }

    internal McpClient? Tool => _card.Tool;
    internal McpToolPresence? Presence => _card.Presence;
    internal McpEntryLaunch? Launch => _card.Launch;
    internal System.DateTimeOffset? LastSeen => _card.LastSeen;

    /// <summary>
    /// A card with no presence counts as connected. IsLive does not count it, so with presence null
    /// and 0 connections IsConnected is true while IsLive is false.
    /// </summary>
    internal bool IsConnected => Presence is null or { State: McpToolState.Connected }
                                 || _card.Connections > 0;
    internal bool HasSettings { get; }
    internal bool OffersNaming => !HasSettings;

    /// <summary>The conversations seen on the last read.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSessions), nameof(SharesRules))]
    internal partial IReadOnlyList<AgentSession> Sessions { get; private set; } = System.Array.Empty<AgentSession>();
    internal bool HasSessions => Sessions.Count > 0;

    /// <summary>More than one conversation is going.</summary>
    internal bool SharesRules => Sessions.Count > 1;

    /// <summary>Offer to connect this tool when it is there but not connected, or its settings can't be read.</summary>
    internal bool OffersConnect => Tool is not null && Presence?.State is McpToolState.NotConnected or McpToolState.CannotTell;
    internal string ConnectLabel => "Connect " + Title + "…";
    internal string RepairLabel => "Repair " + Title + "…";

    /// <summary>Offer to disconnect this tool when it is connected, or its settings can't be read.</summary>
    internal bool OffersDisconnect => Tool is not null && Presence?.State is McpToolState.Connected or McpToolState.CannotTell;

    /// <summary>Offer to repair this tool's entry.</summary>
    [ObservableProperty]
    internal partial bool OffersRepair { get; set; }

    /// <summary>
    /// OffersToolActions is computed and not generated, so its notice has to be raised by hand here
    /// and in Update.
    /// </summary>
    partial void OnOffersRepairChanged(bool value) => OnPropertyChanged(nameof(OffersToolActions));

    internal bool OffersToolActions => OffersRepair || OffersDisconnect;

    internal bool IsOpen
    {
        get => _isOpen;
        set
        {
            // Builds settings only when the row has settings, the value really changed, the row is
            // opening, and nothing was built yet. Any failing condition returns after SetProperty
            // has done whatever it did.
            if (!HasSettings || !SetProperty(ref _isOpen, value) || !value || _settings is not null)
            {
                return;
            }

            _settings = _openSettings(this);
            OnPropertyChanged(nameof(Settings));
        }
    }

    /// <summary>The agent's own settings, open in place. <see langword="null"/> until the row is opened.</summary>
    internal AgentSettingsViewModel? Settings => _settings;

    /// <summary>Read again on every tick — connecting a tool elsewhere must reach an open row.</summary>
    internal void Update(McpClientCard card, System.DateTimeOffset now)
    {
        System.ArgumentNullException.ThrowIfNull(card);

        // Compared with Object.Equals, so two null presences count as unchanged and raise nothing.
        var stateChanged = !System.Object.Equals(_card.Presence, card.Presence);
        _card = card;
        _now = now;
        if (stateChanged)
        {
            // The buttons follow the tool's state; the name and the card don't.
            OnPropertyChanged(nameof(Presence));
            // IsConnected also reads Connections, which changes without a presence change, so this
            // notice can lag the card.
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(OffersConnect));
            OnPropertyChanged(nameof(OffersDisconnect));
            OnPropertyChanged(nameof(OffersToolActions));
        }

        // A session with no folder shows "—". Each status is measured against the _now set just
        // above.
        var sessions = card.Sessions
            .Select(session => new AgentSession(session.Folder ?? "—", Asked(session.LastRequestAt)))
            .ToList();
        // AgentSession is a record, so SequenceEqual compares folder and status by value.
        if (!sessions.SequenceEqual(Sessions))
        {
            // An equal list is not set again, so the row raises nothing for it.
            Sessions = sessions;
        }

        // The same ticks that move Connections move IsLive, since it is recomputed on every call.
        IsLive = card.Connections > 0 || card.Presence is { State: McpToolState.Connected };
        // Parts are joined with " · ". For example, a connected named tool with 2 connections
        // reads "Connected · 2 running · in use now".
        Status = string.Join(" · ", StatusParts(card));
        // Only the Unreadable and Unrecognized states show their Reason. Every other state clears
        // the detail to null.
        StatusDetail = card.Presence?.State is McpToolState.CannotTell or McpToolState.Problem
            ? card.Presence.Reason : null;
    }

    static string InitialsOf(string title)
    {
        // Splits on hyphens, spaces, underscores and dots, dropping empty pieces so "a--b" still
        // yields two words.
        var words = title.Split(['-', ' ', '_', '.'], System.StringSplitOptions.RemoveEmptyEntries);
        // With two or more words, takes their first letters. Otherwise it takes the whole single
        // word, or "" when there is none.
        var initials = words.Length > 1 ? words[0][0].ToString() + words[1][0] : words.FirstOrDefault() ?? string.Empty;
        // Trims to two characters and lowercases, so a title that splits into nothing gives "".
        return new string(initials.Take(2).ToArray()).ToLowerInvariant();
    }

    /// <summary>Where its rule set applies, for the settings card.</summary>
    internal McpVaultReach? Reach { get; private set; }

    /// <summary>Which vaults it reaches.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsReach))]
    internal partial string ReachSummary { get; private set; } = string.Empty;
    internal bool ShowsReach => ReachSummary.Length > 0;

    /// <summary>
    /// A reach is read only for a connected tool that has a launch entry. Otherwise Reach is null
    /// and the summary is empty, which hides it.
    /// </summary>
    internal void ReadReach(string chosenVault)
    {
        Reach = Tool is not null && Presence?.State is McpToolState.Connected && Launch is { } launch
            ? McpVaultReach.Of(launch.Arguments, chosenVault)
            : null;

        // For example, vault paths ending in "Home.x" and "Work.x" read "Home, Work". A reach with
        // no paths reads "—".
        ReachSummary = Reach switch
        {
            null => string.Empty,
            { AllVaults: true } => Resources.Strings.AllVaults,
            { VaultPaths: null or { Count: 0 } } => "—",
            var specific => string.Join(", ", specific.VaultPaths!.Select(System.IO.Path.GetFileNameWithoutExtension)),
        };
    }

    /// <summary>Refreshes the open settings, if there are any.</summary>
    internal void ReadSettings()
    {
        // Does nothing before the row is first opened.
        _settings?.Refresh();
    }

    string Asked(System.DateTimeOffset at)
    {
        // A minute, not twice a second: an agent still thinking over its last
        // answer is not using the tool, and a row flickering says so falsely.
        return _now - at < System.TimeSpan.FromMinutes(1) ? "in use now" : "last asked " + UseText.Ago(at, _now);
    }

    IEnumerable<string> StatusParts(McpClientCard card)
    {
        // An unnamed row yields exactly one part and stops there.
        if (!HasSettings)
        {
            yield return "No name: uses the defaults";
            yield break;
        }

        if (card.Presence is { } presence)
        {
            yield return presence.State switch
            {
                McpToolState.Connected => "Connected",
                McpToolState.NotConnected => "Not connected",
                McpToolState.CannotTell => "Can't read its settings",
                _ => Title + " can't be connected",
            };
        }

        // More than one connection is open at once.
        if (card.Connections > 1)
        {
            // Shown only when more than one connection is open. A single connection adds nothing
            // here.
            yield return string.Create(CultureInfo.CurrentCulture, $"{card.Connections} running");
        }

        if (card.Connections > 0)
        {
            // Any open connection wins over LastSeen, whatever its age.
            yield return "in use now";
        }
        else if (card.LastSeen is { } seen)
        {
            yield return "last asked " + UseText.Ago(seen, _now);
        }
        else if (card.Presence is null)
        {
            // Reached only when there is no presence, no connection and no LastSeen.
            yield return "hasn't asked in the last 30 days";
        }
    }

    public override string ToString() => Title + ", " + Status;

    /// <summary>
    /// Disposes only settings that were actually built.
    /// </summary>
    public void Dispose() => _settings?.Dispose();
}

/// <summary>One agent in the agents list — a conversation that has asked lately.</summary>
/// <param name="Folder">The folder the agent was working in.</param>
/// <param name="Status">Whether it is asking now, and how long ago it last did.</param>
internal sealed record AgentSession(
    string Folder,
    string Status);
