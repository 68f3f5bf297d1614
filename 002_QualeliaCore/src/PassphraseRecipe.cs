/*
 * A passphrase recipe: how many words, joined by which separator. No word list ships with the
 * project, so PasswordGenerator makes each word of syllables drawn at random; Bits counts them.
 */
namespace Qualelia.Core;

/// <summary>The shape of a generated passphrase.</summary>
public readonly record struct PassphraseRecipe
{
	public static PassphraseRecipe Default { get; } = new() { WordCount = 5, Separator = '-' };

	public int WordCount { get; init; }
	public char Separator { get; init; }

	/// <summary>The entropy of one passphrase, in bits.</summary>
	public double Bits => WordCount * PasswordGenerator.BitsPerWord;

	public bool TryValidate(out string error)
	{
		if (WordCount is < 3 or > 20)
		{
			error = "a generated passphrase must have between 3 and 20 words";
			return false;
		}
		error = string.Empty;
		return true;
	}
}
