/*
 * Code-behind that loads the trash view's markup and hooks the list/detail split, deferring a
 * keyboard focus move to the dispatcher whenever the split's back-button state changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

internal sealed partial class TrashView : UserControl {
  public TrashView() {
    AvaloniaXamlLoader.Load(this);

    // Focus follows the split, and only moves when the keyboard is already
    // in this part of the window, so delete-and-move never drags focus out
    // of whatever panel you were working in. On phones, where the detail
    // stands alone (`ShowsBack`), that is the detail's own Back button
    // instead of the list.
    this.FindControl<ListDetail>("Split")!.PropertyChanged += (_, e) => {
      // Only ShowsBack changes matter; every other property change on the split is ignored.
      if (e.Property == ListDetail.ShowsBackProperty) {
        var split = this.FindControl<ListDetail>("Split");
        // Run later rather than inside the change handler, so the check sees the view after this
        // change has finished.
        Dispatcher.UIThread.Post(
          () => {
            // Nothing happens unless the top level is a visible Window that currently holds focus
            // inside this view.
            if (TopLevel.GetTopLevel(this) is
                  Window { IsVisible: true } window
                && KeyboardIsHere(window)) {
              InputElement? target = split!.ShowsBack
                ? this.FindControl<Button>("BackToList")
                : this.FindControl<ListBox>("TrashRows");
              // If the named control is not found, no focus change happens.
              target?.Focus(NavigationMethod.Tab);
            }
          },
          DispatcherPriority.Loaded);
      }
    };
  }

  /// <summary>
  /// Whether the keyboard is in this view (or anywhere, when nothing has
  /// real focus).
  /// </summary>
  bool KeyboardIsHere(Window window) =>
    window.FocusManager?.GetFocusedElement() is not Visual element
    || this.IsVisualAncestorOf(element);
}
