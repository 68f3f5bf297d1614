/*
 * Generates secrets into a SecretBuffer from the system's cryptographic random source. Characters
 * are drawn uniformly from the recipe's pool. Words are made of three syllables, each a consonant
 * and a vowel drawn uniformly, so a passphrase needs no word list; each word carries about 19.9
 * bits.
 */
using System.Security.Cryptography;

namespace Qualelia.Core;

/// <summary>Draws generated passwords and passphrases.</summary>
public static class PasswordGenerator
{
    private const string Consonants = "bdfghjklmnprstvwz";
    private const string Vowels = "aeiou";
    private const int Syllables = 3;

    /// <summary>The single character classes, in the order a pool joins them.</summary>
    public static IEnumerable<PasswordAlphabet> Classes { get; } =
        [PasswordAlphabet.Lowercase, PasswordAlphabet.Uppercase, PasswordAlphabet.Digits, PasswordAlphabet.Symbols];

    /// <summary>The characters of one class.</summary>
    public static string SourceOf(PasswordAlphabet single) => single switch
    {
        PasswordAlphabet.Lowercase => "abcdefghijklmnopqrstuvwxyz",
        PasswordAlphabet.Uppercase => "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
        PasswordAlphabet.Digits => "0123456789",
        PasswordAlphabet.Symbols => "!#$%&()*+,-./:;<=>?@[]^_{|}~",
        _ => throw new ArgumentOutOfRangeException(nameof(single), single, "one character class at a time"),
    };

    /// <summary>Appends a secret made to <paramref name="recipe"/> to <paramref name="into"/>.</summary>
    public static void Append(SecretRecipe recipe, SecretBuffer into)
    {
        ArgumentNullException.ThrowIfNull(into);
        if (!recipe.TryValidate(out var error))
        {
            throw new ArgumentException(error, nameof(recipe));
        }

        Span<char> one = stackalloc char[1];
        if (recipe.Kind == SecretRecipeKind.Characters)
        {
            var pool = recipe.Characters.Characters();
            for (var i = 0; i < recipe.Characters.Length; i++)
            {
                one[0] = pool[RandomNumberGenerator.GetInt32(pool.Length)];
                into.Append(one);
            }

            return;
        }

        for (var word = 0; word < recipe.Words.WordCount; word++)
        {
            if (word > 0)
            {
                one[0] = recipe.Words.Separator;
                into.Append(one);
            }

            for (var syllable = 0; syllable < Syllables; syllable++)
            {
                one[0] = Consonants[RandomNumberGenerator.GetInt32(Consonants.Length)];
                into.Append(one);
                one[0] = Vowels[RandomNumberGenerator.GetInt32(Vowels.Length)];
                into.Append(one);
            }
        }

        one.Clear();
    }
}
