/*
 * The shell view's frame: it loads the markup, follows whichever ShellViewModel is its DataContext,
 * names the window after it, and places the sidebar beside or over the page. The page for the
 * model's Content, the drag-and-drop offers and the keyboard around the two questions are the
 * other pieces' (ShellView.axaml.cs, ShellView.Templates.axaml.cs); they are hooked up through Hook and
 * ShowPage once they are in.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class ShellView : UserControl
{
    private ShellViewModel? _shell;
    private Control? _focusBeforeDiscardPrompt;
    private Control? _focusBeforeHandedPrompt;
    private Control? _focusBeforeImport;

    public ShellView()
    {
        InitializeComponent();
        UseRailTemplates();
        DataContextChanged += (_, _) =>
        {
            var old = _shell;
            if (old is not null) old.PropertyChanged -= OnFrameChanged;
            _shell = DataContext as ShellViewModel;
            if (_shell is not null) _shell.PropertyChanged += OnFrameChanged;
            Hook(old, _shell);
            NameTheWindow();
            PlaceSidebar();
            ShowPage(_shell?.Content);
        };
        AttachedToVisualTree += (_, _) => NameTheWindow();
    }

    private void OnFrameChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ShellViewModel.Content))
            ShowPage(_shell?.Content);
    }

    /// <summary>The window takes the shell's title.</summary>
    private void NameTheWindow()
    {
        if (TopLevel.GetTopLevel(this) is Window window && _shell is not null)
            window.Title = _shell.WindowTitle;
    }

    /// <summary>Beside the page in a wide window; over it, from the left, when the shell says it overlays.</summary>
    private void PlaceSidebar()
    {
        var sidebar = this.FindControl<Border>("Sidebar")!;
        var overlays = _shell?.SidebarOverlays == true;
        Grid.SetColumnSpan(sidebar, 1);
        sidebar.ZIndex = overlays ? 1 : 0;
        sidebar.HorizontalAlignment = overlays ? Avalonia.Layout.HorizontalAlignment.Left : Avalonia.Layout.HorizontalAlignment.Stretch;
    }

    /// <summary>A sidebar that comes into view takes the keyboard, so it can be used at once.</summary>
    private void OnSidebarShownChanged()
    {
        if (_shell?.ShowsSidebar == true)
            this.FindControl<ListBox>("Nav")?.Focus();
    }

    /// <summary>Hooks the other pieces' handlers to a new model; nothing until they are in.</summary>
    partial void Hook(ShellViewModel? old, ShellViewModel? now);

    /// <summary>Puts the page for <paramref name="content"/> in the content area; nothing until the pages are in.</summary>
    partial void ShowPage(object? content);
}
