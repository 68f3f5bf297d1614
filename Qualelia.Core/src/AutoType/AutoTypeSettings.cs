/*
 * Works out whether an entry may auto-type and which keystroke sequence it types. Off and
 * Effective read only the entry and its chain of enclosing groups, walked innermost first. Choose
 * starts from Effective's result, then scans the window associations against the active title.
 * Each pattern goes first to the caller's placeholder fill and then to WindowPattern.Match. Match
 * compiles a fenced pattern as a regular expression and anything else as an anchored wildcard, and
 * it turns compile failures and elapsed deadlines into their own outcomes so Choose can report
 * them and move on to the next row.
 */
using System.Text.RegularExpressions;

namespace Qualelia.Core.AutoType;

/// <summary>A window association: a window title pattern, and the keystroke sequence to use when the
/// active window matches it.</summary>
/// <remarks>An empty <paramref name="Sequence"/> falls back to the entry's effective sequence.</remarks>
internal sealed record AutoTypeAssociation(string Window, string Sequence);

/// <summary>A group's auto-type settings, applied to every entry beneath it.</summary>
/// <remarks>An <paramref name="Enabled"/> of <see langword="false"/> switches auto-type off for the
/// entries beneath the group. An empty <paramref name="Sequence"/> borrows the nearest group above that
/// sets one.</remarks>
internal sealed record GroupAutoType(bool? Enabled, string Sequence);

/// <summary>Where a keystroke sequence came from: the entry's own, an association, a group above the
/// item, or the built-in default.</summary>
/// <remarks>The order is most-to-least specific.</remarks>
public enum AutoTypeSource { Item, Association, Group, BuiltIn }

/// <summary>The sequence a Quick Type run will use, and why.</summary>
/// <remarks><paramref name="Association"/> is the association's one-based position in the entry's
/// order; it is non-null exactly when <paramref name="Source"/> is
/// <see cref="AutoTypeSource.Association"/>.<para/>
/// <paramref name="Unmatched"/> names every association whose window pattern could not be used, with a
/// reason per row.</remarks>
internal sealed record AutoTypeChoice(string Sequence, AutoTypeSource Source, int? Association,
    IReadOnlyList<string> Unmatched);

/// <summary>How an association's window pattern matched an active window.</summary>
internal enum PatternMatch
{
    /// <summary>The pattern matched and its keystrokes are the ones to use.</summary>
    Fits,
    /// <summary>The pattern could be evaluated, and the window isn't that one.</summary>
    Doesnt,
    /// <summary>The pattern could not be compiled.</summary>
    Unreadable,
    /// <summary>The deadline elapsed before the pattern could be judged; like
    /// <see cref="Unreadable"/>, no fact about the window at all.</summary>
    TimedOut,
}

/// <summary>An entry's auto-type settings: whether a run may proceed, and which keystroke sequence it
/// types.</summary>
/// <remarks><paramref name="Groups"/> is the chain of enclosing groups, ordered innermost to outermost.
/// <para/><paramref name="HasUsername"/> and <paramref name="HasPassword"/> say which fields hold
/// something, so the default sequence can leave out a field the entry doesn't hold.</remarks>
internal sealed record AutoTypeSettings(bool Enabled, bool Obfuscated, string Sequence,
    IReadOnlyList<AutoTypeAssociation> Associations, IReadOnlyList<GroupAutoType> Groups,
    bool HasUsername, bool HasPassword, DateTimeOffset? Expires)
{
    /// <summary>
    /// Effective also compares against this value, so a group sequence spelled exactly like it is
    /// trimmed just as the built-in one is.
    /// </summary>
    internal const string DefaultSequence = "{USERNAME}{TAB}{PASSWORD}{ENTER}";
    // The default sequence with the half for the empty field dropped.
    private const string _passwordOnly = "{PASSWORD}{ENTER}";
    private const string _usernameOnly = "{USERNAME}{ENTER}";

    /// <summary>Why this entry's Quick Type refuses outright, or <see langword="null"/> when it may
    /// proceed.</summary>
    internal string? Off =>
        !Enabled ? "Auto-Type is off for this item."
        : Groups.FirstOrDefault(group => group.Enabled == false) is { } ||
            UpToSequence().Any(group => group.Enabled == false)
            ? "Auto-Type is off for a group this item is in."
            : null;

    /// <summary>The sequence a run would type when no window association applies, and where it came
    /// from: the item's own sequence first, then the nearest group that sets one, then the built-in
    /// default.</summary>
    /// <remarks>Association sequences are absent here; they need the active window's title
    /// (<see cref="Choose"/>). When the sequence is the default, a field the entry doesn't hold drops
    /// out of it rather than typing as an empty string.</remarks>
    internal (string Sequence, AutoTypeSource Source) Effective()
    {
        // A non-empty item sequence wins outright and is never trimmed for missing fields, even
        // when it equals the default.
        if (Sequence.Length > 0)
        {
            return (Sequence, AutoTypeSource.Item);
        }

        // Groups runs innermost first, so the first non-empty sequence is the nearest group's; a
        // null here means no group sets one.
        var group = Groups.FirstOrDefault(group => group.Sequence.Length > 0)?.Sequence;
        var source = group is null ? AutoTypeSource.BuiltIn : AutoTypeSource.Group;
        var effective = group ?? DefaultSequence;
        // Trimming happens only when exactly one field is filled. For example, HasUsername false
        // and HasPassword true gives {PASSWORD}{ENTER}, while with both false the full default
        // stays. Source is kept, so a group whose sequence equals the default still reports Group.
        return string.Equals(effective, DefaultSequence, StringComparison.Ordinal) &&
            HasUsername != HasPassword
            ? ((HasUsername ? _usernameOnly : _passwordOnly), source)
            : (effective, source);
    }

    /// <summary>Chooses the sequence by the title of the window the run will type into, reporting where
    /// it came from and what was left out, reason by reason.</summary>
    /// <remarks>Associations are scanned in order and the first whose pattern matches supplies its
    /// sequence, or the effective one when its row leaves the sequence blank. Rows without a pattern
    /// are skipped, and none are scanned for an empty title. Each row whose pattern cannot be used is
    /// named in <see cref="AutoTypeChoice.Unmatched"/> while the rows after it still get their
    /// turn.</remarks>
    internal AutoTypeChoice Choose(string title, Func<string, PlaceholderFill> fill, TimeSpan timeout)
    {
        // Computed once up front, because it is both the fallback result and the sequence for a
        // matching row that leaves its own blank.
        var (effective, source) = Effective();
        List<string> unmatched = [];
        // The title check sits in the loop condition, so an empty title scans nothing and returns
        // the effective sequence with an empty Unmatched list.
        for (var index = 0; index < Associations.Count && title.Length > 0; index++)
        {
            var association = Associations[index];
            // One-based, so the second row is reported and returned as 2.
            var number = index + 1;
            if (association.Window.Length == 0)
            {
                continue;
            }

            // A pattern whose placeholders could not be filled is reported and skipped.
            var filled = fill(association.Window);
            // A null Value means the fill refused, and its Refusal text completes the sentence
            // after "window pattern".
            if (filled.Value is not { } window)
            {
                unmatched.Add(FormattableString.Invariant($"association {number}'s window pattern {filled.Refusal}"));
                continue;
            }

            // Doesnt has no case, so a row that doesn't match simply lets the loop go on to the
            // next one.
            switch (WindowPattern.Match(window, title, timeout))
            {
                case PatternMatch.Fits:
                    // The first fit ends the scan, so Unmatched lists only rows before it; rows
                    // after a match are not checked.
                    return new AutoTypeChoice(
                        association.Sequence.Length > 0 ? association.Sequence : effective,
                        AutoTypeSource.Association, number, unmatched);
                case PatternMatch.Unreadable:
                    unmatched.Add(FormattableString.Invariant($"association {number}'s window pattern is a regular expression qualelia cannot read"));
                    break;
                case PatternMatch.TimedOut:
                    unmatched.Add(FormattableString.Invariant($"association {number}'s window pattern took too long to match this title"));
                    break;
            }
        }

        // Reached when no row fits: the source is Effective's, and Association stays null as
        // AutoTypeChoice requires.
        return new AutoTypeChoice(effective, source, null, unmatched);
    }

    /// <summary>The chain up to and including the first group that sets a sequence.</summary>
    private IEnumerable<GroupAutoType> UpToSequence()
    {
        foreach (var group in Groups)
        {
            yield return group;
            // The group that sets a sequence is yielded before the break, so the chain includes
            // it.
            if (group.Sequence.Length > 0)
            {
                break;
            }
        }
    }
}

/// <summary>
/// Matches a window's title against an association's window pattern.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item><description>a pattern fenced as <c>//regex//</c> is a regular expression, matched ignoring
/// case;</description></item>
/// <item><description>anything else is wildcard text matched against the whole title, ignoring case,
/// where <c>*</c> stands for any run of characters.</description></item>
/// </list>
/// </remarks>
internal static class WindowPattern
{
    /// <summary>
    /// Marks both ends of a regular-expression pattern.
    /// </summary>
    private const string Fence = "//";

    /// <summary>The default deadline a match runs under.</summary>
    internal static readonly TimeSpan Timeout = TimeSpan.FromMilliseconds(100);

    /// <summary>Whether <paramref name="pattern"/> fits <paramref name="title"/>, or why it could not
    /// be judged. Null arguments throw.</summary>
    internal static PatternMatch Match(string pattern, string title, TimeSpan timeout)
    {
        ArgumentNullException.ThrowIfNull(pattern);
        ArgumentNullException.ThrowIfNull(title);
        Regex regex;
        try
        {
            // Fenced patterns use the backtracking engine under the timeout and are not anchored,
            // so they match anywhere in the title. Wildcard text is anchored and uses the
            // NonBacktracking engine.
            regex = IsRegularExpression(pattern)
                 ? new Regex(pattern[Fence.Length..^Fence.Length], RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, timeout)
                 : new Regex(Wildcard(pattern), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant |
                     RegexOptions.NonBacktracking, timeout);
        }
        catch (ArgumentException)
        {
            // Regex construction reports a bad pattern as an ArgumentException, which
            // RegexParseException derives from, and it is turned into an outcome here instead of
            // being thrown to Choose.
            return PatternMatch.Unreadable;
        }

        try
        {
            return regex.IsMatch(title) ? PatternMatch.Fits : PatternMatch.Doesnt;
        }
        catch (RegexMatchTimeoutException)
        {
            // An elapsed deadline says nothing about the title.
            return PatternMatch.TimedOut;
        }
    }

    /// <summary>
    /// At least four characters are required so the two fences cannot overlap: "///" is wildcard
    /// text, while "////" is an empty expression that matches every title.
    /// </summary>
    private static bool IsRegularExpression(string pattern) =>
        pattern.Length >= 2 * Fence.Length &&
        pattern.StartsWith(Fence, StringComparison.Ordinal) &&
        pattern.EndsWith(Fence, StringComparison.Ordinal);

    /// <summary>
    /// Escape turns each * into \*, which is then swapped for .*; for example "*Bank*" becomes
    /// ^(?:.*Bank.*)$, while other metacharacters stay literal.
    /// </summary>
    private static string Wildcard(string pattern) =>
        "^(?:" + Regex.Escape(pattern).Replace("\\*", ".*", StringComparison.Ordinal) + ")$";
}
