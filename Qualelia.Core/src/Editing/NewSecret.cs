/*
 * Holds a new secret that starts out as either text or a recipe and is built only through Of and
 * Generated. Generate turns a recipe into text by drawing into a disposable buffer. It keeps the
 * recipe, so Describe still calls the result generated. Describe and ToString name the kind of
 * secret and never include its text.
 */
namespace Qualelia.Core.Editing;

/// <summary>
/// A secret being written into an edit: named either by its own text, as <c>qualelia set
/// work/github --password-env NAME</c> names a value; or by the recipe that draws it, which the
/// daemon does at the last step.
/// </summary>
/// <remarks>
/// <see cref="ToString"/> is narrowed to say what the secret is rather than repeat its bytes, and
/// <see cref="Generate"/> answers with a copy rather than rewriting this at all.
/// </remarks>
public sealed record NewSecret
{
	/// <summary>Not <c>null</c> when <see cref="Recipe"/> is.</summary>
	public string? Text { get; }
	/// <summary>Not <c>null</c> when <see cref="Text"/> is; drawn from at the last step.</summary>
	public SecretRecipe? Recipe { get; }

	/// <summary>
	/// Private, so the text and recipe pair is set only by the two factories and by Generate.
	/// </summary>
	private NewSecret(string? text, SecretRecipe? recipe)
	{
		Text = text;
		Recipe = recipe;
	}

	/// <exception cref="ArgumentNullException">
	/// <paramref name="text"/> is <c>null</c>.
	/// </exception>
	public static NewSecret Of(string text)
	{
		ArgumentNullException.ThrowIfNull(text);
		return new NewSecret(text, null);
	}

	/// <summary>A secret the daemon draws at the last step — never before it, and never in the terminal.</summary>
	public static NewSecret Generated(SecretRecipe recipe)
	{
		return new NewSecret(null, recipe);
	}

	/// <summary>
	/// Draws the recipe's value; a secret given as text is returned as it is.
	/// </summary>
	internal NewSecret Generate()
	{
		// Text is already set both for given text and for a recipe already drawn, so a second
		// Generate draws nothing new.
		if (Text is not null)
			return this;
		// The buffer is disposed when the method ends, after its contents have been copied into
		// the returned string.
		using var source = new SecretBuffer();
		PasswordGenerator.Append(Recipe!.Value, source);
		return new NewSecret(new string(source.Value), Recipe);
	}

	/// <summary>The <i>terminal saw a password</i> sentence, in the noun the request used.</summary>
	public string Describe(string noun)
	{
		// A generated secret keeps its recipe even after drawing, so it is described by that
		// recipe and not as terminal text.
		if (Recipe is not { } recipe)
			return "the " + noun + " the terminal sent";
		return "a generated " + recipe.Describe(noun);
	}

	public override string ToString() => Describe("value");
}
