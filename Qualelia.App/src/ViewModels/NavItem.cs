/*
 * Holds one rail destination's display state and derives the text a screen reader and a tooltip
 * need from it. Count, DotLive, DotDanger, Detail and Waiting are observable. Each one raises
 * change notices for the derived properties that read it, so bindings to HasBadge, DotWords,
 * DotStopped, RailName and RailTip refresh when their inputs change. HasDot is fixed at
 * initialisation and decides whether the agent state is spoken at all.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.Navigation;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One destination on the left rail, with its agent dot, its waiting work and its badge count.
/// </summary>
internal sealed partial class NavItem : ObservableObject
{
  internal NavItem(Destination destination) => Destination = destination;

  internal Destination Destination { get; }

  internal string Title => Destination.Title;

  /// <summary>The catalogue identity the glyph watermark draws from.</summary>
  internal string Icon => Destination.Icon;

  /// <summary>
  /// The id is built from the destination's Kind, so two rail buttons share an id only if their
  /// kinds are the same.
  /// </summary>
  internal string AutomationId => $"Rail{Destination.Kind}";

  /// <summary>The number shown beside the name.</summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(HasBadge))]
  [NotifyPropertyChangedFor(nameof(RailName))]
  private string count = string.Empty;

  /// <summary>Whether this destination shows an agent dot.</summary>
  internal bool HasDot { get; init; }

  /// <summary>An agent is answering: what the living dot shows.</summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DotWords))]
  [NotifyPropertyChangedFor(nameof(RailName))]
  [NotifyPropertyChangedFor(nameof(RailTip))]
  [NotifyPropertyChangedFor(nameof(DotStopped))]
  private bool dotLive;

  /// <summary>An agent is refusing: what the danger dot shows. It wins over answering when both are true.</summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(DotWords))]
  [NotifyPropertyChangedFor(nameof(RailName))]
  [NotifyPropertyChangedFor(nameof(RailTip))]
  [NotifyPropertyChangedFor(nameof(DotStopped))]
  private bool dotDanger;

  /// <summary>Neither answering nor refusing: what the stopped dot shows.</summary>
  internal bool DotStopped => !DotLive && !DotDanger;

  /// <summary>
  /// Count starts empty, so no badge shows until a caller sets a non-empty count.
  /// </summary>
  internal bool HasBadge => Count.Length > 0;

  /// <summary>The same fact as the dot, said in words a screen reader meets: a dot that only changed colour
  /// would be announced as nothing at all. Empty when this destination has no dot.</summary>
  internal string DotWords => HasDot
    ? DotDanger ? "Refusing agents"
      : DotLive ? "Answering agents"
      : "Not answering agents"
    : string.Empty;

  /// <summary>One plain line of detail, shown when hovering.</summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(RailTip))]
  private string? detail;

  /// <summary>How much work is waiting here.</summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(RailName))]
  private int waiting;

  /// <summary>Destination, agent state and count as one announcement: the rail is buttons with colours
  /// behind them, and a screen reader user meets the buttons and nothing else.</summary>
  internal string RailName
  {
    get
    {
      // Empty parts are dropped before joining. For example, with Title T, a live dot and Waiting
      // 2, the name is "T, Answering agents, 2 waiting". Count is left out whenever HasDot is
      // true.
      var parts = new[]
      {
        Title,
        DotWords,
        Waiting > 0 ? FormattableString.Invariant($"{Waiting} waiting") : string.Empty,
        HasDot ? string.Empty : Count, // the dot already reports it
      };
      return string.Join(", ", parts.Where(part => part.Length > 0));
    }
  }

  /// <summary>
  /// The tooltip joins with a middle dot and adds Detail. It leaves out Count and Waiting, which
  /// RailName speaks.
  /// </summary>
  internal string RailTip => string.Join(" · ",
    new[] { Title, DotWords, Detail ?? string.Empty }.Where(part => part.Length > 0));

  /// <summary>
  /// Unlike RailName, this text includes Count even when the destination has a dot.
  /// </summary>
  public override string ToString() => string.Join(", ", new[] { Title, Count, DotWords }
    .Where(part => part.Length > 0));
}
