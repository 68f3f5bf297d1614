/*
 * Wraps one PasswordFinding for the recommendations board. The constructor resolves the entry's
 * display name and mark through the owner once, then binds four commands that pass this row back
 * to the owner's Open, ChangePassword, Dismiss and ReviewAgain. The text properties are computed
 * on every read from the finding's problem kind: only Weak and Reused are named, and every other
 * kind is treated as expired. IsDismissed has no setter, so a row never changes state; showing a
 * different state takes a new row.
 */
using CommunityToolkit.Mvvm.Input;

using Qualelia.App.Controls;
using Qualelia.App.Globalization;
using Qualelia.Core;
using Qualelia.Core.Recommendations;

namespace Qualelia.App.ViewModels;

// One finding on the board. It knows its owner but carries no behavior of its own: the owner runs what its commands ask.
internal sealed class PasswordRow : IRecommendationRow
{
    // How many named entries a reuse detail lists before it counts the rest.
    private const int _namedSharers = 3;

    // Owns the navigation and recording these commands run.
    private readonly RecommendationsViewModel _owner;

    internal PasswordRow(RecommendationsViewModel owner, PasswordFinding finding, bool isDismissed)
    {
        ArgumentNullException.ThrowIfNull(owner);
        ArgumentNullException.ThrowIfNull(finding);

        Finding = finding;
        IsDismissed = isDismissed;

        // The name and the mark are resolved once, at build: a display sweeping the list must not look them up per row.
        Entry = owner.Named(finding.Entry);
        Mark = owner.MarkOf(finding.EntryUuid);

        // Kept only for Sharers, which resolves the sharing entries' names on every read; the
        // commands capture owner directly.
        _owner = owner;

        OpenCommand = new RelayCommand(() => owner.Open(this));
        ChangePasswordCommand = new RelayCommand(() => owner.ChangePassword(this));
        DismissCommand = new RelayCommand(() => owner.Dismiss(this));
        ReviewAgainCommand = new RelayCommand(() => owner.ReviewAgain(this));
    }

    internal PasswordFinding Finding { get; }

    public string Entry { get; }

    /// <summary>
    /// Any kind other than Weak or Reused is labelled as expired, here and in every switch below.
    /// </summary>
    internal string Problem => Finding.Problem switch
    {
        PasswordProblem.Weak => "Weak password",
        PasswordProblem.Reused => "Reused password",
        _ => "Expired item",
    };

    // Where the finding sits, as prose: it is what says, inside a group of weak rows, which item each one is.
    internal string Where => Finding.Problem switch
    {
        // A guessable secret is the same guessable secret on every item, so the row says which item this one is.
        PasswordProblem.Weak => $"on {Entry}, short or predictable enough to be guessed",
        PasswordProblem.Reused => $"on {Entry}, also on {Sharers()}",
        _ => $"on {Entry}, whose expiry date " +
            $"{(Finding.ExpiredUtc is { } expired ? PersonTime.Moment(expired.ToLocalTime()) : string.Empty)} has passed",
    };

    // The mark the board wears for this row.
    public ItemMark Mark { get; }

    // The colour behind the mark. A value that doesn't parse as N digits is "no colour", not an error.
    public Guid Hue => Guid.TryParseExact(Finding.EntryUuid, "N", out Guid hue) ? hue : Guid.Empty;

    /// <summary>
    /// The short form of Where. For a reused password it passes the sharer list to UseText.AlsoOn.
    /// An expired finding with no ExpiredUtc gives empty text, and HasDetail then reports no
    /// detail.
    /// </summary>
    public string Detail => Finding.Problem switch
    {
        PasswordProblem.Weak => "Short or predictable enough to be guessed",
        PasswordProblem.Reused => UseText.AlsoOn(Sharers()),
        _ => Finding.ExpiredUtc is { } expired ? UseText.Expired(expired) : string.Empty,
    };

    public bool HasDetail => Detail.Length > 0;

    public string EntryPath => RecommendationsViewModel.Shown(Finding.Entry);

    // Which part of the audit a finding sits under: the heading of its group, then the explanation behind each row's dot.
    internal static string Heading(PasswordProblem problem) => problem switch
    {
        PasswordProblem.Weak => "Weak passwords",
        PasswordProblem.Reused => "Reused passwords",
        _ => "Expired items",
    };

    internal static string Reason(PasswordProblem problem) => problem switch
    {
        PasswordProblem.Weak => "Short or predictable enough to be guessed.",
        PasswordProblem.Reused => "The same password is on more than one item.",
        _ => "Their expiry date has passed.",
    };

    public bool IsDismissed { get; }

    /// <summary>
    /// Always the exact opposite of IsDismissed.
    /// </summary>
    public bool NeedsReview => !IsDismissed;

    internal string StateLabel => IsDismissed ? "Dismissed" : "Needs review";

    /// <summary>
    /// For a weak row on Mail that is not dismissed, this reads "Weak password on Mail, short or
    /// predictable enough to be guessed, needs review".
    /// </summary>
    public string Description => $"{Problem} {Where}, {StateLabel.ToLowerInvariant()}";

    public RelayCommand OpenCommand { get; }

    public RelayCommand ChangePasswordCommand { get; }

    // A guessable secret can be replaced in place.
    public bool OffersChangePassword => Finding.Problem == PasswordProblem.Weak && NeedsReview;

    // Names the item so the same button reads true in every row.
    public string ChangePasswordName => $"Change the password of {Entry}";

    public RelayCommand DismissCommand { get; }

    public RelayCommand ReviewAgainCommand { get; }

    // The other items in ordinal order; past three the tail is a count.
    private string Sharers()
    {
        // Names come from the owner and sort by ordinal comparison, so the order follows character
        // codes rather than culture.
        List<string> names = [.. Finding.SharedWith.Select(_owner.Named).Order(StringComparer.Ordinal)];

        // Five sharers A to E give "A, B and 3 other items". Three give "A, B and C", and one
        // gives just its name.
        return names.Count > _namedSharers
            ? $"{names[0]}, {names[1]} and {names.Count - 2} other items"
            : names.Count switch
            {
                1 => names[0],
                _ => $"{string.Join(", ", names.SkipLast(1))} and {names[^1]}",
            };
    }
}
