/*
 * Joins ShellView.axaml.cs and ShellView.2.axaml.cs to the frame: the model's changes, the drag
 * handlers and Escape go to their handlers, the window's commands are told when the sidebar moves,
 * and each Content gets its page from the templates.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class ShellView
{
    /// <summary>The verdict on the file being dragged, kept until the drag leaves.</summary>
    private readonly FileDragData.Judged<FileDrop?> _judged = new();

    private bool _hooked;

    /// <summary>The window's commands, told when the sidebar moves.</summary>
    internal AppCommands? Commands { get; set; }

    partial void Hook(ShellViewModel? old, ShellViewModel? now)
    {
        if (old is not null) old.PropertyChanged -= OnShellChanged;
        if (now is not null) now.PropertyChanged += OnShellChanged;
        if (_hooked)
            return;
        _hooked = true;
        AddHandler(DragDrop.DragEnterEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(KeyDownEvent, OnDiscardPromptEscape, RoutingStrategies.Tunnel);
    }

    partial void ShowPage(object? content)
    {
        var page = this.FindControl<ContentControl>("Page")!;
        page.Content = content switch
        {
            LockedVaultViewModel locked => Templates.LockedVaultPage(),
            EntriesViewModel => Templates.EntriesPage(),
            SettingsViewModel => Templates.SettingsPage(),
            _ => null,
        };
        if (page.Content is Control control)
            control.DataContext = content;
    }
}
