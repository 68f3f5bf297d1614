/*
 * How a secret is generated: either characters (a PasswordRecipe) or words (a PassphraseRecipe).
 * Describe words it for prompts and the audit log; TryValidate refuses a recipe too weak or too
 * long to generate.
 */
using System.Globalization;

namespace Qualelia.Core;

/// <summary>A passphrase's shape: how many words, and what goes between them.</summary>
public readonly record struct PassphraseRecipe
{
    public static PassphraseRecipe Default { get; } = new() { WordCount = 6, Separator = '-' };

    public int WordCount { get; init; }

    public char Separator { get; init; }

    public bool TryValidate(out string error)
    {
        if (WordCount is < 4 or > 20)
        {
            error = "a generated passphrase must have between 4 and 20 words";
            return false;
        }

        if (char.IsControl(Separator) || char.IsLetterOrDigit(Separator))
        {
            error = "a passphrase's separator is a space or a punctuation mark";
            return false;
        }

        error = string.Empty;
        return true;
    }
}

/// <summary>How one secret is generated.</summary>
public readonly record struct SecretRecipe
{
    public static SecretRecipe Default { get; } = For(PasswordRecipe.Default);

    public SecretRecipeKind Kind { get; init; }

    public PasswordRecipe Characters { get; init; }

    public PassphraseRecipe Words { get; init; }

    public static SecretRecipe For(PasswordRecipe characters) => new() { Kind = SecretRecipeKind.Characters, Characters = characters };

    public static SecretRecipe For(PassphraseRecipe words) => new() { Kind = SecretRecipeKind.Words, Words = words };

    public bool TryValidate(out string error) =>
        Kind == SecretRecipeKind.Words ? Words.TryValidate(out error) : Characters.TryValidate(out error);

    /// <summary>The recipe in words, e.g. "20-character password" or "6-word password".</summary>
    public string Describe(string noun) => Kind == SecretRecipeKind.Words
        ? string.Create(CultureInfo.InvariantCulture, $"{Words.WordCount}-word {noun}")
        : string.Create(CultureInfo.InvariantCulture, $"{Characters.Length}-character {noun}");
}
