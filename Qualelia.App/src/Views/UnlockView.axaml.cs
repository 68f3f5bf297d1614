/*
 * Code-behind for the unlock screen that takes one dropped file as a key file and moves focus to
 * the unlock form when the view model accepts a file. The drag handlers ask the view model whether
 * the single dragged path is acceptable, keep that verdict until the drag leaves, and show a
 * caption through the drop cue. The constructor runs InitializeComponent before it looks up the
 * named controls. It moves the FileChosen subscription to each new DataContext.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class UnlockView : UserControl
{
    private readonly UnlockForm _form;

    // Drag-over fires on every pointer move, so the verdict on a path is kept
    // until the drag leaves.
    private readonly FileDragData.Judged<bool> _judged = new();

    public UnlockView()
    {
        InitializeComponent();

        Cue = this.FindControl<DropCue>("Cue")!;
        _form = this.FindControl<UnlockForm>("Form")!;

        // Bubble routing lets drags over child controls reach these handlers as well.
        AddHandler(DragDrop.DragEnterEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        DataContextChanged += (_, _) =>
        {
            // Unsubscribing the old model first stops a replaced view model from still moving
            // focus here.
            if (_watched is not null) _watched.FileChosen -= OnFileChosen;
            _watched = Model;
            if (_watched is not null) _watched.FileChosen += OnFileChosen;
        };
    }

    private void OnFileChosen(object? sender, EventArgs e) => _form.FocusForm();

    private UnlockViewModel? Model => DataContext as UnlockViewModel;
    private UnlockViewModel? _watched;

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        var path = FileDragData.SinglePath(e.DataTransfer);
        var key = Model is { } model && path is not null && _judged.Of(path, model.TakesDrop);

        // When no single path can be read, but the data holds files and not several, the drag
        // still shows Link, without a caption.
        var candidate = path is null
            && !FileDragData.HasMany(e.DataTransfer)
            && e.DataTransfer.Contains(DataFormat.File);

        e.DragEffects = key || candidate ? DragDropEffects.Link : DragDropEffects.None;
        e.Handled = true;

        if (key)
        {
            Cue.Show(this, UnlockViewModel.DropCaption(path!));
            return;
        }
        Cue.Hide();
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        _judged.Forget();
        Cue.Hide();
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // A drop ends the drag, so the same cleanup clears the kept verdict and hides the cue.
        OnDragLeave(sender, e);

        var path = FileDragData.SinglePath(e.DataTransfer);
        // With no view model, the drop counts as refused, and focus moves only when TakeDrop
        // succeeds.
        if (path is not null && (Model?.TakeDrop(path) ?? false))
            _form.FocusForm();
        e.Handled = true;
    }
}
