/*
 * A recipe for a generated secret: either characters (a PasswordRecipe) or words (a
 * PassphraseRecipe). Kind says which half is in force; Describe names it for a sentence and
 * TryValidate checks the half in force.
 */
namespace Qualelia.Core;

/// <summary>How a generated secret is drawn: so many characters, or so many words.</summary>
public readonly record struct SecretRecipe
{
	public static SecretRecipe Default { get; } = For(PasswordRecipe.Default);

	public SecretRecipeKind Kind { get; init; }
	public PasswordRecipe Characters { get; init; }
	public PassphraseRecipe Words { get; init; }

	public static SecretRecipe For(PasswordRecipe characters) => new() { Kind = SecretRecipeKind.Characters, Characters = characters };

	public static SecretRecipe For(PassphraseRecipe words) => new() { Kind = SecretRecipeKind.Words, Words = words };

	/// <summary>The entropy of one drawn secret, in bits.</summary>
	public double Bits => Kind == SecretRecipeKind.Words ? Words.Bits : Characters.Bits;

	public bool TryValidate(out string error) =>
		Kind == SecretRecipeKind.Words ? Words.TryValidate(out error) : Characters.TryValidate(out error);

	/// <summary>"20-character password", "5-word password": the recipe in a few words around <paramref name="noun"/>.</summary>
	public string Describe(string noun) => Kind == SecretRecipeKind.Words
		? $"{Words.WordCount}-word {noun}"
		: $"{Characters.Length}-character {noun}";
}
