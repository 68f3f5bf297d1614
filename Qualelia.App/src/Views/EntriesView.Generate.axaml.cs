/*
 * The editor's "…" beside Generate: opens the Generate Password dialog over the screen's shared
 * generator options, and Apply puts its value into the item's replacement password.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class EntriesView
{
    internal void OnGenerateWithOptions(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not EntriesViewModel { Detail.Edit: { } edit } items)
            return;
        var dialog = GeneratePasswordWindow.For(items.Clipboard, items.GeneratorChoices, edit.ReplacementPassword);
        if (TopLevel.GetTopLevel(this) is Window owner)
            dialog.ShowDialog(owner);
        else
            dialog.Show();
    }
}
