using CommunityToolkit.Mvvm.Input;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>One vault item carrying an environment tag the rule set cannot parse.
/// When the tag's lower-case form reads as an environment tag, that form is
/// offered as the fix; otherwise the row only explains the problem.</summary>
internal sealed record EnvTagProblemRow(
    ProjectTagProblem Problem,
    RelayCommand Open,
    RelayCommand Change)
{
    /// <summary>The tag in its lower-case form when that reads as an environment tag,
    /// or null when lower-casing does not make it readable.</summary>
    internal string? Fixed => ProjectTag.Read(Problem.Tag.ToLowerInvariant()) is { Kind: ProjectTagKind.Member } tag
        ? tag.Tag : null;

    internal bool HasFix => Fixed is not null;

    internal string FixLabel => Fixed is { } tag
        ? UseText.ChangeTo(EntryNameSanitizer.Sanitize(ProjectTag.Read(tag)!.Environment, EntryNameSanitizer.MaximumLength).Text)
        : string.Empty;

    internal string Title => EntryNameSanitizer.Sanitize(Problem.Entry.Title, EntryNameSanitizer.MaximumLength).Text;

    internal string Sentence => HasFix
        ? UseText.TagIsNotAStage(Title, EntryNameSanitizer.Sanitize(Problem.Tag.Split(':')[^1], EntryNameSanitizer.MaximumLength).Text)
        : EntryNameSanitizer.SanitizeProse(
            $"{Title} has the tag {Problem.Tag}, which puts it in no environment: {Problem.Problem}." +
            (Problem.Protects ? " Every agent request for the item is still asked live." : string.Empty),
            1024).Text;
}
