/*
 * A generated-password recipe sets the length, the character classes and whether lookalikes are
 * dropped. From these it derives the character pool and the entropy. Characters walks
 * PasswordGenerator.Classes and joins each class the Alphabet flags include. Bits is the length
 * times log2 of the pool size, and TryValidate guards the length and the alphabet.
 */
using System.Text;

namespace Qualelia.Core;

/// <summary>The shape of a password Qualelia makes itself, rather than reads out of an entry.</summary>
public readonly record struct PasswordRecipe
{
	public static PasswordRecipe Default { get; } = new() { Length = 20, Alphabet = PasswordAlphabet.Default, ExcludeLookalikes = false };

	public int Length { get; init; }
	public PasswordAlphabet Alphabet { get; init; }
	public bool ExcludeLookalikes { get; init; }

	/// <summary>The entropy of one generated password, in bits.</summary>
	public double Bits
	{
		get
		{
			int pool = Characters().Length;
			// For example, 20 characters from a pool of 64 give 20 × 6 = 120 bits; an empty pool
			// yields 0 instead of negative infinity from log2.
			return pool > 0 ? Length * Math.Log2(pool) : 0;
		}
	}

	/// <summary>Whether the recipe has a length in range and at least one class to draw from.</summary>
	public bool TryValidate(out string error)
	{
		// Both bounds are inclusive: 8 and 256 pass, while 7 and 257 fail.
		if (Length is < 8 or > 256)
		{
			error = "a generated password must be between 8 and 256 characters";
			return false;
		}
		if (Alphabet == PasswordAlphabet.None)
		{
			error = "a generated password needs at least one kind of character";
			return false;
		}
		error = string.Empty;
		return true;
	}

	/// <summary>The characters the combined recipe can draw from — each class's own sequence, minus its lookalikes when asked.</summary>
	internal string Characters()
	{
		StringBuilder characters = new();
		foreach (PasswordAlphabet single in PasswordGenerator.Classes)
			characters.Append(Characters(single));
		return characters.ToString();
	}

	/// <summary>The characters the recipe draws from <paramref name="single"/>, or an empty string when it does not draw from it.</summary>
	internal string Characters(PasswordAlphabet single)
	{
		// This is a flag overlap test, so a combined value counts as drawn from if any of its bits
		// are set in Alphabet.
		if ((Alphabet & single) == PasswordAlphabet.None)
			return string.Empty;
		string characters = PasswordGenerator.SourceOf(single);
		if (!ExcludeLookalikes)
			return characters;
		StringBuilder kept = new(characters.Length);
		// The filter applies within each class, so a class made only of lookalikes contributes
		// nothing.
		foreach (char character in characters)
			if (!"Il1O0".Contains(character, StringComparison.Ordinal))
				kept.Append(character);
		return kept.ToString();
	}
}
