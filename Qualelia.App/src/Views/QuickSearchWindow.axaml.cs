/*
 * Wraps the window's markup content in a scaling layout so the interface zoom applies before the
 * window sizes itself. On opening it picks the opaque style and focuses the search field. Key
 * presses are caught at the window before any child sees them and become view-model calls. The
 * selection lives in the view-model and is bound to the list, so after an arrow move the window
 * only scrolls the list; losing activation closes it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The quick-search window. It is a borderless, topmost overlay that does not appear in
/// the taskbar. It shows a glass card with a search field, a result list and a status
/// row. The result list is capped at 378 px. Escape asks the view-model to close the
/// window, and the window closes itself when it loses activation.
/// </summary>
internal sealed partial class QuickSearchWindow : Window
{
    // A fixed, stable title (no vault data in it).
    internal static readonly string FixedTitle = Strings.QuickSearch + " - qualelia";

    /// <summary>
    /// Both fields are looked up by the names used in the markup and forced non-null, so renaming
    /// either control there breaks the window at first use.
    /// </summary>
    private readonly ListBox _results;
    private readonly TextBox _field;

    public QuickSearchWindow()
    {
        InitializeComponent();
        Title = FixedTitle;
        _results = this.FindControl<ListBox>("QuickSearchResults")!;
        _field = this.FindControl<TextBox>("QuickSearchField")!;
        // LayoutTransform is layout-aware: SizeToContent measures the scaled
        // content, so the card comes out the same size as every other window.
        if (Content is Control content)
        {
            // Clearing Content first frees the old content from the window, since a control can
            // have only one parent, before it is placed inside the Panel.
            Content = null;
            var transform = new LayoutTransformControl
            {
                LayoutTransform = new ScaleTransform(InterfaceZoom.Factor, InterfaceZoom.Factor),
                Child = new Panel { Children = { content } },
            };
            Content = transform;
        }

        // Once the window is shown, mark it "opaque" when no transparency was granted
        // (the card then drops its margin, rounding and shadow), and focus the search box.
        Opened += (_, _) =>
        {
            Classes.Set("opaque", ActualTransparencyLevel == WindowTransparencyLevel.None);
            _field.Focus(NavigationMethod.Unspecified);
        };

        // Dismiss when it loses activation.
        Deactivated += (_, _) => Close();

        // The window-scoped shortcuts act on the selected row, which ↑/↓ move:
        // Enter copies the chosen account's password, Ctrl+Enter opens it in the
        // main window, Ctrl+Shift+C copies its username, Ctrl+T copies its code and
        // Escape closes. On macOS, Cmd replaces Ctrl. The handler runs at the Window
        // in the tunnel phase, so a focused row can't swallow the keys. A plain Enter
        // on a button is left to that button.
        AddHandler(KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    // DataContext is the view-model.
    internal QuickSearchWindow(QuickSearchViewModel model) : this() => DataContext = model;

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not QuickSearchViewModel vm) return;
        var ctrl = OperatingSystem.IsMacOS() ? KeyModifiers.Meta : KeyModifiers.Control;
        var fromButton = e.Source is Button;
        switch (e.Key)
        {
            // Modifiers are compared with ==, so each shortcut needs that exact set: Shift+Down
            // falls to default. Down passes +1 and Up passes -1.
            case Key.Up or Key.Down when e.KeyModifiers == KeyModifiers.None:
                vm.MoveChoice(e.Key == Key.Down ? 1 : -1);
                ShowChosenRow(vm);
                break;
            case Key.Enter when e.KeyModifiers == KeyModifiers.None && !fromButton:
                // The task is not awaited, so the key is marked handled before the copy finishes.
                vm.CopyPasswordAsync(); // fire-and-forget
                break;
            case Key.Enter when e.KeyModifiers == ctrl:
                vm.OpenInWindow();
                break;
            // Plain Ctrl+C is not caught here, so it still copies selected text in the search
            // field.
            case Key.C when e.KeyModifiers == (ctrl | KeyModifiers.Shift):
                vm.CopyUsernameAsync();
                break;
            case Key.T when e.KeyModifiers == ctrl:
                vm.CopyOneTimeCodeAsync();
                break;
            case Key.Escape when e.KeyModifiers == KeyModifiers.None:
                vm.Close();
                break;
            default:
                // Returning here skips setting Handled, so the key keeps routing to the focused
                // control.
                return; // not ours — typed characters still reach the search field
        }
        e.Handled = true;
    }

    // ↑/↓ change the selection through the view-model, so scroll the chosen row
    // into view.
    private void ShowChosenRow(QuickSearchViewModel model)
    {
        if (model.Selected is { } row)
        {
            // IndexOf gives -1 when the chosen row is not among the list's current items, and
            // scrolling is then skipped.
            var index = _results.Items.IndexOf(row);
            if (index >= 0) _results.ScrollIntoView(index);
        }
    }
}
