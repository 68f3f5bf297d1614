/*
 * Builds a sorted list of a site's stored usernames from the vault's use counts, drops any that
 * sanitizing would alter, and picks the most-used one. As text is typed, Matching narrows that
 * list to case-insensitive substring hits and caches the result for the last trimmed text. Filter
 * gives the AutoCompleteBox a predicate that keeps only items in the suggested list. Completion
 * and Spoken both work from that same match list.
 */
using Avalonia.Controls;
using Qualelia.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualelia.App.ViewModels;

/// <summary>
/// Usernames the vault already holds, offered when one is typed.
/// A site has a handful of accounts, so the matches are exact and cost no network.
/// </summary>
internal sealed class UsernameSuggestions
{
    /// <summary>
    /// With ten names holding "a", only the first eight in ordinal order are kept.
    /// </summary>
    private const int _most = 8;
    private readonly IReadOnlyList<string> _used;
    /// <summary>
    /// Starts null, so the first call to Matching always computes, even for blank text.
    /// </summary>
    private string _matchedText;
    private IReadOnlyList<string> _matched = [];

    /// <summary>Initial suggestions for this site, sorted.</summary>
    internal UsernameSuggestions(Vault vault)
    {
        // A null vault gives an empty map, so Used is empty and MostUsed is null.
        var uses = vault?.ReadUsernameUses()
            ?? new Dictionary<string, int>(StringComparer.Ordinal);
        // Only stored usernames qualify. Older builds accepted anything typed,
        // so a bidirectional or zero-width name is in some vaults already;
        // dropping it here keeps it out of the list.
        _used = uses.Keys
            .Where(username => !DisplayTextSanitizer.Sanitize(username, DisplayTextSanitizer.MaximumLength).WasAltered)
            .Order(StringComparer.Ordinal).ToList();
        // MaxBy keeps the first of tied counts in the sorted order: {"bob":3,"amy":3} gives "amy".
        MostUsed = _used.Count == 0 ? null
            : _used.MaxBy(username => uses[username]);
    }

    /// <summary>The site's most-used username, offered inline at once.</summary>
    internal string MostUsed { get; }

    /// <summary>Every offerable username, before any typing narrows them.</summary>
    internal IReadOnlyList<string> Used => _used;

    /// <summary>
    /// The <see cref="AutoCompleteBox.ItemFilter"/>. It decides both the dropdown's
    /// contents and whether Tab completes inline.
    /// </summary>
    internal static AutoCompleteFilterPredicate<object> Filter(
        Func<string, IReadOnlyList<string>> suggested)
    {
        ArgumentNullException.ThrowIfNull(suggested);
        // The suggested delegate runs once for each item tested, and null typed text is passed as
        // empty.
        return (typed, item) => item is string username
            && suggested(typed ?? string.Empty).Contains(username, StringComparer.Ordinal);
    }

    /// <summary>
    /// The usernames worth offering against what has been typed: those holding the text
    /// as a substring, capped so the list stays scannable. Empty early on, when
    /// <see cref="MostUsed"/> has already been offered.
    /// </summary>
    /// <remarks>
    /// Contains rather than starts-with: it is cheap, and someone who remembers the
    /// second half of a name finds it.
    /// </remarks>
    internal IReadOnlyList<string> Matching(string typed)
    {
        ArgumentNullException.ThrowIfNull(typed);
        var text = typed.Trim();
        // Recomputes only when the trimmed text changes, so repeated calls for the same text
        // return the same list.
        if (text != _matchedText)
        {
            _matchedText = text;
            _matched = _used.Where(username => Holds(username, text)).Take(_most).ToList();
        }
        return _matched;
    }

    /// <summary>
    /// Empty text matches nothing, so blank input yields no matches. An exact ordinal match is left
    /// out because there is nothing left to complete, but "Amy" still lists "amy".
    /// </summary>
    private static bool Holds(string username, string text) =>
        text.Length > 0
        && username.Contains(text, StringComparison.OrdinalIgnoreCase)
        && !string.Equals(username, text, StringComparison.Ordinal);

    /// <summary>
    /// The first of <paramref name="matching"/> that extends
    /// <paramref name="typed"/> as a prefix, for inline completion.
    /// </summary>
    internal static string Completion(string typed, IReadOnlyList<string> matching)
    {
        ArgumentNullException.ThrowIfNull(typed);
        ArgumentNullException.ThrowIfNull(matching);
        if (typed.Length == 0)
        {
            return null;
        }
        // With typed "al" and ["alice","sal"], this returns "alice", since "sal" only contains the
        // text. The result keeps the stored casing.
        return matching.FirstOrDefault(username => username.Length > typed.Length
            && username.StartsWith(typed, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The autocomplete announcement for this state, or null for none.</summary>
    internal static string Spoken(string typed, IReadOnlyList<string> matching)
    {
        ArgumentNullException.ThrowIfNull(matching);
        var completion = Completion(typed ?? string.Empty, matching);
        if (completion is not null)
        {
            // A single match has no list to open, so the Down arrow hint is omitted.
            return matching.Count == 1
                ? $"Completes to {completion}, used in this vault. Tab accepts it; Escape dismisses it."
                : $"Completes to {completion}, used in this vault."
                    + $" Tab accepts it; Down arrow lists all {matching.Count} matches; Escape dismisses it.";
        }
        // With no inline completion, only the match count is announced, and zero matches means
        // silence.
        return matching.Count switch
        {
            0 => null,
            1 => "1 username used in this vault matches. Down arrow lists it; Escape closes the list.",
            _ => $"{matching.Count} usernames used in this vault match. Down arrow lists them;"
                + " Escape closes the list.",
        };
    }
}
