/*
 * One tag on an item, as a chip: its text made safe to show, whether it files the item into a
 * project, and the command that takes it off again (null where the chip is only shown).
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>A tag chip.</summary>
internal sealed class EntryTagChip
{
    internal EntryTagChip(string tag, Action<EntryTagChip>? remove = null)
    {
        ArgumentNullException.ThrowIfNull(tag);
        Tag = tag;
        RemoveCommand = remove is null ? null : new RelayCommand(() => remove(this));
    }

    internal string Tag { get; }

    internal string Display => EntryNameSanitizer.Sanitize(Tag, EntryNameSanitizer.MaximumLength).Text;

    internal bool IsProject => ProjectTag.Read(Tag).Kind == ProjectTagKind.Member;

    internal ICommand? RemoveCommand { get; }

    internal string? RemoveLabel => RemoveCommand is null ? null : $"Remove tag {Display}";

    public override string ToString() => Display;
}
