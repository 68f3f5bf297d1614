/*
 * Turns compare and paste-preview data from the core layer into rows and column headings that the
 * environment pane binds to, running every key, stage and reason through EntryNameSanitizer before
 * it is shown. Paste preview rows come from either a parsed paste line or a planned key write, and
 * both reduce the other affected projects to one sentence through AlsoChanges. Stage columns build
 * their badge, tooltip and spoken text from the same MissingCount. Key rows read almost everything
 * through the cell of the stage the pane edits, so they need that stage present among their cells.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>One column change a paste of a <c>.env</c> file would make.</summary>
/// <param name="Key">The column's name, or <c>Line 7</c> for a refused line.</param>
/// <param name="Change"><c>Adds</c>, <c>Replaces</c>, <c>Unchanged</c>, or the refusal.</param>
/// <param name="Also">Where else the change applies, or empty.</param>
/// <param name="IsRefused">Whether the line is refused.</param>
internal sealed record EnvPastePreviewRow(
    string Key, string Change, string Also, bool IsRefused)
{
  internal bool HasAlso => Also.Length > 0;

  /// <summary>Why a refused line was refused, or null.</summary>
  internal string? Tip { get; init; }

  /// <summary>
  /// A line with an empty key has no name to show, so it is labelled by its line number instead.
  /// Only EnvPasteChange.Unchanged marks the row refused and gives it a tooltip, while any change value
  /// other than Add, Replace or Unchanged takes its wording from ShortReason.
  /// </summary>
  internal static EnvPastePreviewRow Of(EnvPasteRow row, string project) => new(
      Key: row.Key.Length > 0 ? EntryNameSanitizer.Sanitize(row.Key).Text
          : UseText.Line(row.Line),
      Change: row.Change switch
      {
        EnvPasteChange.New => Strings.PasteAdds,
        EnvPasteChange.Replaces => Strings.PasteReplaces,
        EnvPasteChange.Unchanged => Strings.PasteUnchanged,
        _ => ShortReason(row),
      },
      Also: AlsoChanges(row.AlsoIn, project),
      IsRefused: row.Change == EnvPasteChange.Refused)
  {
    // The Change column holds the short refusal wording, and this keeps the full sanitized reason
    // for the tooltip, so a refused row reads briefly but can still be explained.
    Tip = row.Change == EnvPasteChange.Refused
        ? EntryNameSanitizer.SanitizeProse(row.Reason).Text : null,
  };

  /// <summary>
  /// A planned write is never shown as refused, and every change other than Add or Replace,
  /// whatever its value, reads as unchanged.
  /// </summary>
  internal static EnvPastePreviewRow Of(EnvKeyWrite write, string project) => new(
      Key: EntryNameSanitizer.Sanitize(write.Key).Text,
      Change: write.Change switch
      {
        EnvWriteChange.New => Strings.PasteAdds,
        EnvWriteChange.Replaces => Strings.PasteReplaces,
        _ => Strings.PasteUnchanged,
      },
      Also: AlsoChanges(write.AlsoIn, project),
      IsRefused: false);

  /// <summary>
  /// Each membership is rendered relative to the current project through ShownFrom before UseText
  /// joins the list into one sentence.
  /// </summary>
  private static string AlsoChanges(
      IReadOnlyList<ProjectMembership> also, string project)
  {
    // An empty list gives an empty string, which makes HasAlso false so the view can hide the
    // note.
    if (also.Count == 0) return string.Empty;
    var items = new List<string>();
    items.AddRange(
        from membership in also select membership.ShownFrom(project));
    return UseText.AlsoChanges(items.ToImmutableArray());
  }

  /// <summary>
  /// The checks run in order: a keyless line gets its full reason, a standard field name gets the
  /// standard-name text, and a name passing IsHomeVariableName gets its full reason. Any other key
  /// gets the reserved-prefix text, so a key that is neither standard nor a home variable name
  /// reads as a reserved prefix.
  /// </summary>
  private static string ShortReason(EnvPasteRow row)
  {
    var key = row.Key;
    if (key.Length == 0) return EntryNameSanitizer.SanitizeProse(row.Reason).Text;
    if (FieldNameRules.IsStandard(key)) return Strings.PasteStandardName;
    return EnvConvention.IsHomeVariableName(key) || !EnvConvention.IsValidKey(key, out var why) && !why!.Contains("prefix", System.StringComparison.Ordinal)
        ? EntryNameSanitizer.SanitizeProse(row.Reason).Text
        : Strings.PasteReservedPrefix;
  }
}

/// <summary>One release stage's column heading.</summary>
/// <param name="Name">The stage's name.</param>
/// <param name="IsProtected">Whether releases to it ask about it.</param>
/// <param name="IsSelected">Whether this is the stage the pane edits.</param>
/// <param name="Select">Picks this stage as the one to compare with the others.</param>
internal sealed record EnvProfileColumn(
    string Name, bool IsProtected, bool IsSelected, RelayCommand Select)
{
  internal string DisplayName => EntryNameSanitizer.Sanitize(Name).Text;

  /// <summary>How many values this stage lacks that another stage has, or zero.</summary>
  internal int MissingCount { get; init; }

  /// <summary>Whether this stage's name is being edited in place.</summary>
  internal bool IsRenaming { get; init; }

  /// <summary>Starts editing this stage's name in place, or null where the column
  /// cannot be renamed.</summary>
  internal RelayCommand? Rename { get; init; }

  /// <summary>Whether this column can be renamed.</summary>
  internal bool CanRename => Rename is not null;
  internal bool HasMissing => MissingCount > 0;
  /// <summary>
  /// The visible badge formats the count in the current culture, while Spoken and Tip always use
  /// invariant digits.
  /// </summary>
  internal string MissingCountText => MissingCount.ToString(CultureInfo.CurrentCulture);

  /// <summary>What a screen reader hears for this column's button, in one string, with
  /// the count spelled out.</summary>
  internal string Spoken => string.Join(", ",
      new[]
      {
        DisplayName,
        IsProtected ? "protected" : string.Empty,
        MissingCount switch
        {
          0 => string.Empty,
          1 => "1 missing value",
          var count => FormattableString.Invariant($"{count} missing values"),
        },
      }
          .Where(part => part.Length > 0));

  /// <summary>What a pointer is told about this column's button.</summary>
  internal string Tip
  {
    get
    {
      // Protected and missing are tested together first so both facts land in one sentence. For a
      // protected stage with MissingCount 2 this reads "… asks before every release, and lacks 2
      // values another stage has."; a plain stage with nothing missing falls through to the "Show
      // …'s variables" prompt.
      if (IsProtected && HasMissing)
        return DisplayName + " asks before every release, and lacks " + Missing + " another stage has.";
      if (IsProtected) return DisplayName + " asks before every release.";
      return HasMissing
          ? DisplayName + " lacks " + Missing + " another stage has."
          : "Show " + DisplayName + "'s variables";
    }
  }

  /// <summary>
  /// Exactly one gives "a value" and any other count gives "N values", though Tip only reads this
  /// when the count is above zero.
  /// </summary>
  private string Missing => MissingCount != 1
      ? FormattableString.Invariant($"{MissingCount} values")
      : "a value";
}

/// <summary>
/// One key's value in each release stage, the stage the open pane edits marked.
/// </summary>
/// <param name="Key">The key's name.</param>
/// <param name="Cells">One per release stage, in compare order.</param>
/// <param name="Stage">The stage the pane is editing; its value is the one the other
/// stages are compared with.</param>
internal sealed record EnvKeyRow(
    string Key, IReadOnlyList<EnvProfileCell> Cells, string Stage)
{
  internal string DisplayKey => EntryNameSanitizer.Sanitize(Key).Text;

  /// <summary>The cell of the stage the pane is editing.</summary>
  internal EnvProfileCell Selected => Cells.First(cell => string.Equals(cell.Profile, Stage, System.StringComparison.Ordinal));
  /// <summary>
  /// Selected finds the stage's cell with First and an ordinal name match, so this and every other
  /// property built on it throws InvalidOperationException unless Cells holds a cell whose Profile
  /// equals Stage exactly.
  /// </summary>
  internal EnvVariableRow? Variable => Selected.Variable;
  internal bool HasVariable => Variable is not null;

  /// <summary>
  /// The stages where this key is absent, sanitized, in compare order.
  /// </summary>
  internal IReadOnlyList<string> MissingIn => [.. Cells
      .Where(cell => cell.IsMissing)
      .Select(cell => EntryNameSanitizer.Sanitize(cell.Profile).Text)];

  /// <summary>Whether the key is absent in at least one stage.</summary>
  internal bool IsFlagged => MissingIn.Count > 0;

  /// <summary>What the selected cell says about the stages missing this key, or empty
  /// when none is.</summary>
  internal string MissingNote => IsFlagged ? UseText.MissingIn(MissingIn) : string.Empty;

  /// <summary>Whether the open stage has no line for this key at all.</summary>
  internal bool IsMissingHere => Selected.IsMissing;

  /// <summary>
  /// Whether the open stage's line carries a value and that value is the same as
  /// another stage's.
  /// </summary>
  internal bool IsSameAs => Selected.State == EnvCellState.Set && Selected.SameValueAs.Count > 0;

  /// <summary>What the open stage's cell says when its value is the same as other
  /// stages' values, naming those stages. Empty when <see cref="IsSameAs"/> is not.</summary>
  internal string SameAsNote => !IsSameAs
      ? string.Empty
      : UseText.SameAs([.. Selected.SameValueAs.Select(
          stage => EntryNameSanitizer.Sanitize(stage).Text)]);

  /// <summary>What the open stage's masked cell reserves its width for, or nothing
  /// when its value is the same as another stage's.</summary>
  internal int MaskedLength => IsSameAs ? 0 : 10;

  /// <summary>Whether the open stage has a line for this key.</summary>
  internal bool HasValue => !IsMissingHere;

  /// <summary>What the open stage's cell says when the variable itself is faulty.
  /// Empty otherwise.</summary>
  internal string Problem => Selected.State == EnvCellState.Unusable
      ? Selected.Note
      : string.Empty;

  /// <summary>Whether the open stage's cell says something worth reading of it.</summary>
  internal bool HasProblem => Problem.Length > 0;

  /// <summary>The common source this row carries its own <see cref="From"/> against.
  /// Not set from the live compare.</summary>
  internal string? CommonSource { get; init; }

  /// <summary>Where the key's value comes from: the one file that carries it, or how
  /// many do. Empty when there are none, or when its only source is the common one.</summary>
  internal string From
  {
    // The result is decided from the selected cell's sources and titles, in the order of the
    // checks below.
    get
    {
      var sources = Selected.Sources;
      var titles = Selected.SourceTitles;
      // With no titles there is nothing to name, whatever Sources holds.
      if (titles is { Count: 0 }) return string.Empty;
      // This runs after the title check, so a value whose one source equals CommonSource stays
      // silent even when it has a title. Since CommonSource is not set from the live compare, this
      // case only arises for rows built with it.
      if (sources is { Count: 1 }
          && sources[0] == CommonSource)
        return string.Empty;
      // The count comes from the titles, not the sources. One title is shown as it stands, and
      // three titles give "3 items" in invariant digits.
      return titles is { Count: 1 }
          ? titles[0]
          : FormattableString.Invariant($"{titles.Count} items");
    }
  }

  /// <summary>What a reader is told about where the value comes from, or empty.</summary>
  internal string FromNote => From.Length > 0 ? UseText.FromItem(From) : string.Empty;

  /// <inheritdoc cref="EnvProfileCell.FullSourceNote"/>
  internal string FromTip => Selected.FullSourceNote;

  /// <summary>Whether this key is worth singling out at all.</summary>
  internal bool HasDetail => IsFlagged || FromNote.Length > 0;

  /// <summary>What a screen reader hears for the open stage's value.</summary>
  internal string Spoken => Selected.Spoken;
}
