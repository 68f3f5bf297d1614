/*
 * Joins ShellView.axaml.cs and ShellView.Templates.axaml.cs to the frame: the model's changes, the drag
 * handlers and Escape go to their handlers, and the window's commands are told when the sidebar
 * moves; each Content's page is ShellView.Pages.axaml.cs's.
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
        if (old is not null)
        {
            old.PropertyChanged -= OnShellChanged;
            old.SearchFocusRequested -= OnSearchFocusRequested;
        }
        if (now is not null)
        {
            now.PropertyChanged += OnShellChanged;
            now.SearchFocusRequested += OnSearchFocusRequested;
        }
        if (_hooked)
            return;
        _hooked = true;
        AddHandler(DragDrop.DragEnterEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(KeyDownEvent, OnDiscardPromptEscape, RoutingStrategies.Tunnel);
    }
}
