/*
 * One variable of the open stage: its key, the item it lives on, and the commands the variable
 * menu runs on it (copy its value, replace it, remove it), which the project pane supplies.
 */
using System.Windows.Input;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>A variable row of the open stage.</summary>
internal sealed record EnvVariableRow(string Key, EntryName Entry, ICommand CopyValueCommand, ICommand ReplaceCommand, ICommand RemoveCommand)
{
    internal string DisplayKey => EntryNameSanitizer.Sanitize(Key).Text;

    internal string From => EntryNameSanitizer.Sanitize(Entry.Title, EntryNameSanitizer.MaximumLength).Text;
}
