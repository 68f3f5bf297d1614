/*
 * Draws generated secrets into a SecretBuffer with the system's cryptographic random source.
 * Characters come from the classes of the recipe's alphabet; words are made of three
 * consonant-vowel syllables each (no word list ships with the project), so every word carries
 * the same, countable entropy.
 */
using System.Security.Cryptography;

namespace Qualelia.Core;

/// <summary>Makes passwords and passphrases from their recipes.</summary>
public static class PasswordGenerator
{
	const string Consonants = "bdfghjklmnprstvz";
	const string Vowels = "aeiou";
	const int SyllablesPerWord = 3;

	/// <summary>The single character classes, in the order a combined alphabet lists them.</summary>
	public static IEnumerable<PasswordAlphabet> Classes { get; } =
		[PasswordAlphabet.Lowercase, PasswordAlphabet.Uppercase, PasswordAlphabet.Digits, PasswordAlphabet.Symbols];

	/// <summary>The bits of one generated word.</summary>
	public static double BitsPerWord { get; } = SyllablesPerWord * Math.Log2(Consonants.Length * Vowels.Length);

	/// <summary>The characters of one class.</summary>
	public static string SourceOf(PasswordAlphabet single) => single switch
	{
		PasswordAlphabet.Lowercase => "abcdefghijklmnopqrstuvwxyz",
		PasswordAlphabet.Uppercase => "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
		PasswordAlphabet.Digits => "0123456789",
		PasswordAlphabet.Symbols => "!#$%&()*+,-./:;<=>?@[]^_{|}~",
		_ => string.Empty,
	};

	/// <summary>Appends one secret drawn from <paramref name="recipe"/> to <paramref name="into"/>.</summary>
	public static void Append(SecretRecipe recipe, SecretBuffer into)
	{
		ArgumentNullException.ThrowIfNull(into);
		if (!recipe.TryValidate(out var error))
			throw new ArgumentException(error, nameof(recipe));
		Span<char> one = stackalloc char[1];
		if (recipe.Kind == SecretRecipeKind.Words)
		{
			for (var word = 0; word < recipe.Words.WordCount; word++)
			{
				if (word > 0)
				{
					one[0] = recipe.Words.Separator;
					into.Append(one);
				}
				for (var syllable = 0; syllable < SyllablesPerWord; syllable++)
				{
					one[0] = Consonants[RandomNumberGenerator.GetInt32(Consonants.Length)];
					into.Append(one);
					one[0] = Vowels[RandomNumberGenerator.GetInt32(Vowels.Length)];
					into.Append(one);
				}
			}
			return;
		}
		var pool = recipe.Characters.Characters();
		if (pool.Length == 0)
			throw new ArgumentException("the recipe leaves no characters to draw from", nameof(recipe));
		for (var i = 0; i < recipe.Characters.Length; i++)
		{
			one[0] = pool[RandomNumberGenerator.GetInt32(pool.Length)];
			into.Append(one);
		}
	}
}
