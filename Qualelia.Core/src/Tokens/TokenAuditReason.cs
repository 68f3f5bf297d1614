/*
 * Builds and reads the reason text of token audit rows in the form token <id> '<name>': <said>.
 * Format writes that shape, and TryName recovers the name as the text between the first " '" and
 * the first "': ". Text without the prefix or without both markers in that order gives false.
 */
using System.Diagnostics.CodeAnalysis;

namespace Qualelia.Core.Tokens;

/// <summary>The reason of one token auditing row, and how it names the token.</summary>
/// <remarks>
/// The reason is <c>token &lt;id&gt; '&lt;name&gt;': &lt;what had been refused&gt;</c> — the id
/// followed by the name. Rows from before this format name neither; <see cref="TryName"/> returns
/// <c>false</c> for them.
/// </remarks>
public static class TokenAuditReason
{
    /// <summary>
    /// Matched ordinally and includes the trailing space, so "tokens" is not a match.
    /// </summary>
    private const string _prefix = "token ";

    /// <summary>The reason of a row naming token <paramref name="id"/> by <paramref name="name"/>, that had been <paramref name="said"/>.</summary>
    public static string Format(string id, string name, string said)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(said);

        // Nothing is escaped, so a quote or "': " inside id or name is written as it stands.
        return $"{_prefix}{id} '{name}': {said}";
    }

    /// <summary>Whether <paramref name="reason"/> is a token auditing row's, and its name when so.</summary>
    public static bool TryName(string reason, [NotNullWhen(true)] out string? name)
    {
        ArgumentNullException.ThrowIfNull(reason);

        name = null;
        // Rows not starting with the prefix are left unnamed.
        if (!reason.StartsWith(_prefix, StringComparison.Ordinal))
            return false;
        // Both markers are searched from the start of the reason, so the first occurrence of each
        // decides.
        int opening = reason.IndexOf(" '", StringComparison.Ordinal);
        int closing = reason.IndexOf("': ", StringComparison.Ordinal);
        // The closing marker must lie beyond the opening one, so an empty name, as in "token 1 '':
        // x", also gives false.
        if (opening < 0 || closing <= opening + "' ".Length)
            return false;
        // The name runs from just past the space and quote up to the closing quote.
        name = reason[(opening + "' ".Length)..closing];
        return true;
    }
}
