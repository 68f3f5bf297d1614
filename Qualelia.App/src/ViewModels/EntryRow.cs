/*
 * Models one search result card. It is built once from init-only data: name, path, which fields
 * matched, username, URL, kind and tags. From that data it derives the lines the card draws, such
 * as why it matched and the shared-name tell. `Apply` is the only mutating step. It reads this
 * entry's state from an activity map and updates `Use`, `LastUsedText` and `LastUsedTicks`,
 * raising `PropertyChanged` only for values that actually changed. Custom equality lets a rebuilt
 * result list match new rows against old ones that draw the same card.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualelia.Core;
using Qualelia.Core.Activity;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.Session;

namespace Qualelia.App.ViewModels;

// A search result as the list draws it. Equality covers what the card shows, so a
// refreshed copy of a row that looks the same compares equal to it.
internal sealed record EntryRow(string Title, string GroupPath,
    MatchedFields Fields = MatchedFields.None) : INotifyPropertyChanged
{
    /// <summary>
    /// Raised only by the `LastUsedText` and `Use` setters. The init-only properties never raise
    /// it.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    // Which entry this is.
    internal required string Uuid { get; init; }

    // Which vault holds it, when a search spans them.
    internal AppVaultSession? Vault { get; init; }
    /// <summary>
    /// Left empty when only one vault is searched, which hides the vault name on the card.
    /// </summary>
    internal string VaultName { get; init; } = string.Empty;
    internal bool ShowsVaultName => VaultName.Length > 0;

    // Enough to fetch THIS entry rather than the first one sharing its path and title.
    internal EntryName Name => new(GroupPath, Title) { Uuid = Uuid };
    internal bool SharesItsUuid { get; init; }

    // Whether the name points at this row: its UUID matches, and where that UUID is
    // shared with another row, its path and title match too.
    internal bool Is(EntryName item) =>
        item is not null
        && string.Equals(item.Uuid, Uuid, StringComparison.Ordinal)
        && (!SharesItsUuid || item == Name);
    /// <summary>
    /// True whenever a tell is set, even an empty one. `SecondLine` uses the tell only when it has
    /// characters.
    /// </summary>
    internal bool SharesItsName => SharedNameTell is not null;
    internal string? SharedNameTell { get; init; }
    internal string DisplayPath =>
        SameNameTells.WithTell(
            EntryNameSanitizer.SanitizePath(Path, 16, EntryNameSanitizer.MaximumLength).Text, SharedNameTell);
    internal string DisplayName => SameNameTells.WithTell(DisplayTitle, SharedNameTell);
    /// <summary>
    /// For example, an empty group with title "Mail" gives "Mail", and group "Work/Ops" gives
    /// "Work/Ops/Mail".
    /// </summary>
    internal string Path => GroupPath.Length == 0 ? Title : $"{GroupPath}/{Title}";
    /// <summary>
    /// Computed once, when the row is constructed. A `with` expression copies the stored value
    /// rather than recomputing it.
    /// </summary>
    internal string DisplayTitle { get; } = EntryNameSanitizer.Sanitize(Title, EntryNameSanitizer.MaximumLength).Text;

    /// <summary>
    /// Empty columns are dropped, so the joined text never shows doubled commas.
    /// </summary>
    public override string ToString() =>
        string.Join(", ", new[] { DisplayTitle, Why, DisplayUsername, DisplayUrl,
                        KindLabel, VaultName, ChangedText, LastUsedText }
            .Where(static column => !string.IsNullOrEmpty(column)));

    // For the list only, sanitised at the point of use.
    internal string Username { get; init; } = string.Empty;
    internal string Url { get; init; } = string.Empty;
    /// <summary>
    /// Sanitised on every read, from the raw value kept for the list.
    /// </summary>
    internal string DisplayUsername => DisplayTextSanitizer.Sanitize(Username, DisplayTextSanitizer.MaximumLength).Text;
    internal string DisplayUrl => DisplayTextSanitizer.Sanitize(Url, DisplayTextSanitizer.MaximumLength).Text;

    // What the card draws under its title: why it matched, else the tell for a name it
    // shares, else the username, else its sort.
    internal string SecondLine =>
        Why.Length > 0 ? Why
        : SharedNameTell is { Length: > 0 } tell ? tell
        : DisplayUsername.Length > 0 ? DisplayUsername
        : KindLabel;

    // Starred.
    internal bool IsFavorite { get; init; }

    // Shared with someone.
    internal bool IsShared { get; init; }

    // Filed into a project.
    internal bool InProject { get; init; }

    // Which mark the card draws.
    private ItemMark? _mark;

    /// <summary>
    /// Cached on first read from `Url`, `Kind` and `InProject`.
    /// </summary>
    internal ItemMark Mark => _mark ??= Qualelia.App.Controls.ItemMarks.Of(Url, Kind, InProject);

    // When it was last changed; absent stays absent, not zero.
    internal DateTimeOffset? Modified { get; init; }
    /// <summary>
    /// Null when `Modified` is null, so sorting can tell "unknown" apart from an early time.
    /// </summary>
    internal long? ModifiedTicks => Modified?.UtcTicks;

    // When it was last changed, as the card says it.
    internal string ChangedText { get; init; } = string.Empty;
    /// <summary>
    /// Null rather than empty, so no tip is shown when there is no text.
    /// </summary>
    internal string? ChangedTip => ChangedText.Length > 0 ? ChangedText : null;

    // A value per entry to pick its colour from; empty when the UUID is not 32 hex digits.
    internal Guid Hue => Guid.TryParseExact(Uuid, "N", out var hue) ? hue : Guid.Empty;

    internal IReadOnlyList<string> Tags { get; init; } = System.Array.Empty<string>();

    // How recently it was USED, phrased the way the card says it. Empty when nothing has
    // reached this entry, so a card that has not been used prints no time.
    private string _lastUsedText = string.Empty;
    /// <summary>
    /// The setter raises `PropertyChanged` only when the text changes under an ordinal comparison.
    /// </summary>
    internal string LastUsedText
    {
        get => _lastUsedText;
        private set
        {
            if (!string.Equals(_lastUsedText, value, StringComparison.Ordinal))
            {
                _lastUsedText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LastUsedText)));
            }
        }
    }

    // The same instant as ticks, for sorting. Null when never used, so an unused entry is
    // left out of the comparison rather than filed at tick zero.
    internal long? LastUsedTicks
    {
        // Set only by `Apply`. It stays null until `Apply` has run.
        get;
        private set;
    }

    /// <summary>Where the card stands with the activity map - which emphasis its hue takes.</summary>
    internal EntryUseState Use
    {
        get;
        private set
        {
            // Assigning the same state again raises nothing, so repeated calls to `Apply` stay
            // quiet.
            if (field == value)
            {
                return;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Use)));

            // The three states are read off the markup by styles that key on them.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInUse)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRecent)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIdle)));
        }
    }

    /// <summary>
    /// The three flags each read `Use`, so they change together whenever `Use` changes.
    /// </summary>
    internal bool IsInUse => Use == EntryUseState.InUse;
    internal bool IsRecent => Use == EntryUseState.Recent;
    internal bool IsIdle => Use == EntryUseState.Idle;

    /// <summary>
    /// Brings the card to where the map stands - which emphasis it takes, and how recently it
    /// was USED - and raises <see cref="PropertyChanged"/> only where something changed.
    /// </summary>
    /// <param name="activity">The map to read this entry's state from.</param>
    /// <param name="now">The instant the relative phrase is to be read against.</param>
    internal void Apply(EntryActivity activity, DateTimeOffset now)
    {
        ArgumentNullException.ThrowIfNull(activity);

        // The lookup uses `Name`, which carries the UUID, so the state belongs to this entry even
        // when another entry has the same path and title.
        var use = activity.Use(Name, SharesItsName);
        Use = use.State;
        // When the state is InUse, `LastUsedTicks` below becomes `long.MaxValue`, placing the row
        // above any real time.
        LastUsedText = UseText.LastUsed(use, now);

        // In use sorts first of everything, whatever the clock says since.
        LastUsedTicks = use.State == EntryUseState.InUse
            ? long.MaxValue : use.LastUsed?.UtcTicks;
    }

    /// <summary>
    /// The vault is compared by reference. The usage values take no part, so rows differing only
    /// in those compare equal.
    /// </summary>
    public bool Equals(EntryRow? other) =>
        other is not null
        && ReferenceEquals(Vault, other.Vault)
        && string.Equals(Uuid, other.Uuid, StringComparison.Ordinal)
        && string.Equals(Title, other.Title, StringComparison.Ordinal)
        && string.Equals(GroupPath, other.GroupPath, StringComparison.Ordinal)
        && string.Equals(Username, other.Username, StringComparison.Ordinal)
        && string.Equals(Url, other.Url, StringComparison.Ordinal)
        && Kind == other.Kind
        && string.Equals(SharedNameTell, other.SharedNameTell, StringComparison.Ordinal)
        && Fields == other.Fields
        && Modified == other.Modified
        && string.Equals(ChangedText, other.ChangedText, StringComparison.Ordinal)
        && IsFavorite == other.IsFavorite
        && IsShared == other.IsShared
        && InProject == other.InProject
        && Tags.SequenceEqual(other.Tags, StringComparer.Ordinal);

    /// <summary>
    /// The hash combines a subset of the fields `Equals` compares, so rows that compare equal
    /// always hash equal.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Title, GroupPath, Fields);

    // The word for its sort.
    internal string KindLabel =>
        EntryKinds.Label(Kind);

    // Why it matched, where the title does not already show it: empty when the name or
    // group matched, else the URL and the matching tags.
    internal string Why
    {
        get
        {
            // A name or group match is already visible in the title, so nothing extra is shown.
            if (Fields.HasFlag(MatchedFields.Title) || Fields.HasFlag(MatchedFields.GroupPath))
            {
                return string.Empty;
            }

            var parts = new System.Collections.Generic.List<string>();
            if (Fields.HasFlag(MatchedFields.Url))
            {
                parts.Add(Strings.URL);
            }
            // With the Tag flag but no tags, nothing is added.
            if (Fields.HasFlag(MatchedFields.Tag) && Tags.Count > 0)
            {
                var terms = string.Join(", ", Tags.Select(static tag =>
                    Qualelia.Core.EntryNameSanitizer.Sanitize(tag, Qualelia.Core.EntryNameSanitizer.MaximumLength).Text));
                // All of the row's tags are listed. For example, Url and Tag flags with tags
                // ["work", "ops"] give "URL, tags work, ops".
                parts.Add(Tags.Count == 1 ? "tag " + terms : "tags " + terms);
            }
            // When neither flag adds anything, this is empty and `SecondLine` moves on to the
            // tell.
            return string.Join(", ", parts);
        }
    }

    // Its sort.
    internal EntryKind Kind { get; init; }

    // The glyph drawn beside the title.
    internal string Icon => EntryKinds.Icon(Kind);

}
