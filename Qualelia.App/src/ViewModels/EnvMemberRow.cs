/*
 * One item of the open stage, as the members list shows it, with the command that takes it out of
 * the stage (its tag removed; the item stays).
 */
using System.Windows.Input;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>An item in the open stage.</summary>
internal sealed record EnvMemberRow(EntryName Entry, ICommand Remove)
{
    internal string Title => EntryNameSanitizer.Sanitize(Entry.Title, EntryNameSanitizer.MaximumLength).Text;

    internal string Path => EntryNameSanitizer.SanitizePath(Entry.GroupPath).Text;
}
