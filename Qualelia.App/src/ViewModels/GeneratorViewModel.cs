/*
 * The generator's options as the GeneratorOptions panel binds them: characters (length, letters,
 * digits, symbols, lookalikes left out) or words (count and separator). Recipe is the SecretRecipe
 * they make, or null while they make none, with Error saying why; StrengthText reads its bits.
 * TakeChoicesFrom copies another set's picks, which is how a dialog starts from the shared
 * options and hands them back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>The options a generated password or passphrase is made from.</summary>
internal sealed partial class GeneratorViewModel : ObservableObject
{
    internal int MinLength => 8;
    internal int MaxLength => 128;
    internal int MinWords => 4;
    internal int MaxWords => 12;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWords), nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial bool IsCharacters { get; set; } = true;

    internal bool IsWords
    {
        get => !IsCharacters;
        set => IsCharacters = !value;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial int Length { get; set; } = PasswordRecipe.Default.Length;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial bool UseLetters { get; set; } = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial bool UseDigits { get; set; } = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial bool UseSymbols { get; set; } = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial bool LeaveOutLookalikes { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial int WordCount { get; set; } = PassphraseRecipe.Default.WordCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Recipe), nameof(Error), nameof(Warning), nameof(StrengthText), nameof(StrengthTip))]
    internal partial string Separator { get; set; } = PassphraseRecipe.Default.Separator.ToString();

    /// <summary>The recipe the options make, before it is checked.</summary>
    private SecretRecipe Drafted => IsWords
        ? SecretRecipe.For(new PassphraseRecipe { WordCount = WordCount, Separator = Separator is { Length: > 0 } s ? s[0] : ' ' })
        : SecretRecipe.For(new PasswordRecipe
        {
            Length = Length,
            Alphabet = (UseLetters ? PasswordAlphabet.Lowercase | PasswordAlphabet.Uppercase : PasswordAlphabet.None)
                | (UseDigits ? PasswordAlphabet.Digits : PasswordAlphabet.None)
                | (UseSymbols ? PasswordAlphabet.Symbols : PasswordAlphabet.None),
            ExcludeLookalikes = LeaveOutLookalikes,
        });

    /// <summary>Why the options make no recipe, or null when they make one.</summary>
    internal string? Error => Drafted.TryValidate(out var error) ? null
        : char.ToUpperInvariant(error[0]) + error[1..] + ".";

    /// <summary>The recipe the options make, or null while <see cref="Error"/> says why not.</summary>
    internal SecretRecipe? Recipe => Error is null ? Drafted : null;

    /// <summary>What the panel warns of: an error, or a weak recipe.</summary>
    internal string? Warning => Error ?? (Bits < 64 ? "Short: easier to guess than it looks." : null);

    /// <summary>The recipe's entropy; a word is three syllables of 17 consonants and 5 vowels.</summary>
    private double Bits => Recipe is not { } recipe ? 0
        : recipe.Kind == SecretRecipeKind.Words ? recipe.Words.WordCount * 3 * Math.Log2(17 * 5)
        : recipe.Characters.Bits;

    internal string StrengthText => Recipe is null ? string.Empty : $"About {(int)Bits} bits";

    internal string StrengthTip => "How many guesses, as a power of two, a guesser who knows these options needs at most.";

    /// <summary>Copies every pick of <paramref name="other"/> into this one.</summary>
    internal void TakeChoicesFrom(GeneratorViewModel other)
    {
        ArgumentNullException.ThrowIfNull(other);
        IsCharacters = other.IsCharacters;
        Length = other.Length;
        UseLetters = other.UseLetters;
        UseDigits = other.UseDigits;
        UseSymbols = other.UseSymbols;
        LeaveOutLookalikes = other.LeaveOutLookalikes;
        WordCount = other.WordCount;
        Separator = other.Separator;
    }
}
