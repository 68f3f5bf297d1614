/*
 * Loads the sheet's XAML and attaches focus handlers. When the template sheet becomes visible, a
 * deferred call focuses the first visible tile. The title and username boxes select their text on
 * any non-pointer focus.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

/// <summary>The list's New item sheet code-behind.</summary>
internal sealed partial class NewItemSheet : UserControl
{
    public NewItemSheet()
    {
        // Loading must come first, because the FindControl lookups below would find nothing
        // beforehand, and the dereference after each ! would throw.
        AvaloniaXamlLoader.Load(this);
        this.FindControl<Control>("TemplateSheet")!.PropertyChanged += (_, change) =>
        {
            // Only a change to visible triggers this, and posting at Loaded priority defers the
            // focus until higher-priority queued work has run.
            if (change.Property == IsVisibleProperty && change.NewValue is true)
                Dispatcher.UIThread.Post(FocusFirstTile, DispatcherPriority.Loaded);
        };
        // Select the whole title on any focus except a pointer click, so a click can still place the caret.
        this.FindControl<TextBox>("NewItemTitle")!.GotFocus += (sender, e) =>
        {
            if (e.NavigationMethod != NavigationMethod.Pointer)
                (sender as TextBox)?.SelectAll();
        };
        // Same for the username: select it all unless focused by a pointer click.
        this.FindControl<UsernameBox>("NewEntryUsername")!.GotFocus += (_, e) =>
        {
            // Here the TextBox comes from e.Source, not sender. If the source is not a TextBox,
            // nothing is selected.
            if (e.NavigationMethod != NavigationMethod.Pointer)
                (e.Source as TextBox)?.SelectAll();
        };
    }

    /// <summary>
    /// Searches buttons in visual-tree order and skips any that are not effectively visible. If the
    /// tiles or a visible button are missing, nothing happens.
    /// </summary>
    private void FocusFirstTile() =>
        this.FindControl<ItemsControl>("TemplateTiles")?.GetVisualDescendants().OfType<Button>()
            .FirstOrDefault(tile => tile.IsEffectivelyVisible)?.Focus(NavigationMethod.Tab);
}
