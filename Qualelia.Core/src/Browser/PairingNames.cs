/*
 * Checks a proposed pairing name and builds a default one. Problem applies its rules in order (the
 * vault naming rules, the length limit, invisible or unassigned characters, then a collision with
 * a taken name) and returns the first message that applies. Suggested renumbers its candidate
 * until Problem accepts it.
 */
namespace Qualelia.Core.Browser;

/// <summary>
/// The rules on what one browser's pairing may be called, and the answers: a check of a name as it's typed, and a name
/// that doesn't collide with one that's taken.
/// </summary>
public static class PairingNames
{
    /// <summary>
    /// The longest a pairing's name may be, in characters.
    /// </summary>
    public const int MaximumLength = 64;

    /// <summary>
    /// Why <paramref name="name"/> can't be a pairing's name, in one line a person can act on, or null when it can.
    /// </summary>
    public static string? Problem(string name, IEnumerable<string> taken)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(taken);

        if (!VaultNameRules.IsValidName(name, nameof(name), out var validation))
        {
            return validation;
        }
        if (name.Length > MaximumLength)
        {
            return $"the name can be at most {MaximumLength} characters";
        }
        // Each UTF-16 unit is checked on its own, so every character outside the basic plane, such
        // as an emoji, is refused as a surrogate.
        if (name.Any(c => char.GetUnicodeCategory(c) is
                System.Globalization.UnicodeCategory.Format or
                System.Globalization.UnicodeCategory.Surrogate or
                System.Globalization.UnicodeCategory.OtherNotAssigned))
        {
            return "the name cannot contain invisible or unassigned characters";
        }
        // The comparison is ordinal, so "Chrome" and "chrome" do not collide.
        return taken.Contains(name, StringComparer.Ordinal) ? "Another pairing has this name." : null;
    }

    /// <summary>
    /// A name for a new pairing with this browser: the browser and the computer's name, numbered on until no other
    /// pairing has it.
    /// </summary>
    public static string Suggested(
        BrowserIdentity identity,
        string computer,
        IReadOnlyCollection<string> taken)
    {
        ArgumentNullException.ThrowIfNull(identity);
        ArgumentNullException.ThrowIfNull(computer);
        ArgumentNullException.ThrowIfNull(taken);

        // Keeps at most 32 ASCII letters and digits, so "My-PC.local" gives "Chrome on MyPClocal".
        // A computer name with none of them gives just "Chrome".
        var host = new string(computer.Where(char.IsAsciiLetterOrDigit).Take(32).ToArray());
        var basis = host.Length == 0 ? identity.Browser : $"{identity.Browser} on {host}";
        var candidate = basis;
        var ordinal = 2;
        // With "Edge on Desk" and "Edge on Desk 2" both taken, this tries the basis, then "Edge on
        // Desk 2", then returns "Edge on Desk 3".
        while (Problem(candidate, taken) is not null)
        {
            candidate = $"{basis} {ordinal}";
            ordinal++;
        }
        return candidate;
    }
}
