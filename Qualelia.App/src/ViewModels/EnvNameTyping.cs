/*
 * Filters typed characters into stage and variable names without rejecting input: unwanted
 * characters are dropped and the rest are mapped. Normalize is Inserted applied to an empty field.
 * Inserted cleans only the typed text and fits it into whatever room the existing name leaves.
 */
using System.Text;

namespace Qualelia.App.ViewModels;

/// <summary>
/// Turns what is typed into new-environment fields into names the vault will accept, as it is
/// typed.
///
/// <para>
/// A variable name is uppercase letters, digits and underscore: a lowercase letter is
/// uppercased, a space or hyphen becomes an underscore, and anything else is ignored. A stage
/// name is lowercase letters, digits and hyphen: an uppercase letter is lowercased, a space,
/// hyphen or underscore becomes a hyphen, and anything else is ignored.
/// </para>
///
/// <para>
/// What will not fit within <see cref="MostLength"/> is left out while it is typed.
/// </para>
/// </summary>
internal static class EnvNameTyping
{
    /// <summary>The longest a variable name may grow while it is typed.</summary>
    internal const int MostLength = Qualelia.Core.FieldNameRules.MaximumLength;

    /// <summary>
    /// What a typed stage name becomes: lowercase letters, digits and hyphens, at most 32 of them.
    /// </summary>
    internal static string Stage(string typed)
    {
        ArgumentNullException.ThrowIfNull(typed);

        var result = new StringBuilder(typed.Length);
        foreach (char c in typed)
        {
            // Only ASCII letters and digits pass, so an accented letter is dropped rather than
            // mapped.
            if (char.IsAsciiLetter(c) || char.IsAsciiDigit(c))
            {
                result.Append(char.ToLowerInvariant(c));
            }
            else if ((c is ' ' or '-' or '_') && result.Length > 0)
            {
                // A separator becomes a hyphen, except at the start.
                result.Append('-');
            }
        }

        // Each separator becomes its own hyphen, so "My  App" gives "my--app". The result is then
        // cut to its first 32 characters.
        return result.Length > 32 ? result.ToString(0, 32) : result.ToString();
    }

    /// <summary>What typed text becomes on its own, as if typed into an empty field.</summary>
    internal static string Normalize(string typed)
    {
        return Inserted(string.Empty, 0, typed);
    }

    /// <summary>
    /// What <paramref name="typed"/> becomes when inserted at <paramref name="at"/> into a
    /// variable name that already holds <paramref name="name"/>.
    /// </summary>
    internal static string Inserted(string name, int at, string typed)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(typed);

        var result = new StringBuilder(typed.Length);
        foreach (char c in typed)
        {
            if (char.IsAsciiLetter(c))
            {
                result.Append(char.ToUpperInvariant(c));
                continue;
            }

            if (char.IsAsciiDigit(c) || c is '_')
            {
                result.Append(c);
                continue;
            }

            if (c is ' ' or '-')
            {
                result.Append('_');
            }
        }

        // A name may not start with a digit, so one that lands first is given an underscore
        // before it.
        if (at is 0 && result.Length > 0 && char.IsAsciiDigit(result[0]))
        {
            result.Insert(0, '_');
        }

        // Room is what the existing name leaves of 128, never below zero. With 120 characters
        // already present, 12 typed characters keep only their first 8.
        int room = Math.Max(0, MostLength - name.Length);
        return result.Length > room ? result.ToString(0, room) : result.ToString();
    }
}
