/*
 * Keeps keyboard focus and drag-and-drop feedback in step with the shell view model.
 * OnShellChanged routes each property change from the model: it renames the window, relays sidebar
 * layout changes, reselects sidebar rows after a rebuild, and handles the two prompts and the
 * import page. Each of those three captures the focused control when it appears and refocuses it
 * when it goes. Most focus moves are posted at Loaded priority, so the target controls exist and
 * have been laid out first. The drag handlers judge a single-file payload against the shell's
 * offer and show a cue, and the drop either takes the offer or refuses the file.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class ShellView : UserControl
{
    void OnDiscardPromptEscape(object? sender, KeyEventArgs e)
    {
        // Escape backs out of whatever the detail pane is confirming.
        if (e.Key == Key.Escape && _shell is { HasDiscardPrompt: true } dirty)
        {
            // The checks run in order, so the discard prompt wins. If both prompts are open, the
            // first Escape answers only the discard prompt and a second one answers the handoff
            // prompt.
            Qualelia.App.Commands.Press(dirty.KeepDraftCommand, null);
            e.Handled = true;
        }
        // The handoff question is the same.
        else if (e.Key == Key.Escape && _shell is { HasHandedPrompt: true } handed)
        {
            Qualelia.App.Commands.Press(handed.KeepVaultCommand, null);
            e.Handled = true;
        }
        // A narrow window's shown rail is not focusable, so its deliberate ✕ does not take focus - Escape must still dismiss it.
        else if (e.Key == Key.Escape && _shell is { SidebarOverlays: true } vm) { vm.CloseSidebarOverlay(); e.Handled = true; }
    }

    /// <summary>The two cues are one case of one pattern: each remembers what held the keyboard, and each puts it on the question's first button.</summary>
    void OnDiscardPromptChanged(bool asking)
    {
        if (asking)
        {
            // Captured synchronously, before the posted focus move, so it records the control the
            // user had rather than the prompt's button.
            _focusBeforeDiscardPrompt = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() as Control;
        }
        // Loaded priority lets the prompt's buttons exist before Focus runs. A missing KeepDraft
        // button is skipped by the null-conditional.
        Dispatcher.UIThread.Post(() =>
        {
            if (asking)
            {
                this.FindControl<Button>("KeepDraft")?.Focus();
            }
            else
            {
                // The sidebar's pinned frame does not re-show. It carried the highlight from before the asking and held it, so the cue came down over a wrong-looking sidebar.
                this.FindControl<ListBox>("Nav")!.SelectedItem = _shell?.SelectedSidebarRow;
                this.FindControl<ListBox>("RailNav")!.SelectedItem = _shell?.SelectedRailPlace;
                // ...and the keyboard goes back to where it was taken from.
                if (_focusBeforeDiscardPrompt is { IsEffectivelyVisible: true } previous)
                {
                    previous.Focus();
                }
            }
        }, DispatcherPriority.Loaded);
    }

    /// <summary>Put the keyboard on the handoff card's first button, "Keep this vault", and give it back when the card goes.</summary>
    void OnHandedPromptChanged(bool asking)
    {
        if (asking)
        {
            _focusBeforeHandedPrompt = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() as Control;
            Dispatcher.UIThread.Post(() => this.FindControl<Button>("KeepVault")?.Focus(), DispatcherPriority.Loaded);
        }
        else if (_focusBeforeHandedPrompt is { IsEffectivelyVisible: true } previous)
        {
            previous.Focus();
        }
    }

    void OnShellChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ShellViewModel.WindowTitle))
        {
            NameTheWindow();
        }
        // Either property runs the same three steps, always in this order: place the sidebar,
        // notify the commands, then update the shown state.
        if (e.PropertyName is nameof(ShellViewModel.ShowsSidebar) or nameof(ShellViewModel.SidebarOverlays))
        {
            PlaceSidebar();
            Commands?.SidebarChanged();
            OnSidebarShownChanged();
        }
        // The selection is bound two-way, but the list is rebuilt after the model's change and the control keeps null, so the visible highlight cleared when the menu changed.
        if (e.PropertyName == nameof(ShellViewModel.SidebarRows))
        {
            // Posted so that it runs after the rebuilt list has its items; otherwise the control
            // would keep null.
            Dispatcher.UIThread.Post(() => this.FindControl<ListBox>("Nav")!.SelectedItem = _shell?.SelectedSidebarRow, DispatcherPriority.Loaded);
        }
        if (e.PropertyName == nameof(ShellViewModel.HasDiscardPrompt) && _shell is not null)
        {
            OnDiscardPromptChanged(_shell.HasDiscardPrompt);
        }
        if (e.PropertyName == nameof(ShellViewModel.HasHandedPrompt) && _shell is not null)
        {
            OnHandedPromptChanged(_shell.HasHandedPrompt);
        }
        // Everything below handles only HasImport, and only while a model is attached.
        if (e.PropertyName != nameof(ShellViewModel.HasImport) || _shell is null)
        {
            return;
        }
        // The import page leaves only when a vault opens, and its pickers take the keyboard with them. Put it back where it was; if that is no longer reachable, put it on a control that always is.
        if (_shell.HasImport)
        {
            _focusBeforeImport = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement() as Control;
            return;
        }
        Dispatcher.UIThread.Post(RestoreFocusAfterImport, DispatcherPriority.Loaded);
    }

    void RestoreFocusAfterImport()
    {
        // The saved control must be visible and still attached to a top level. Otherwise focus
        // falls to the first visible SidebarNew, Nav or RailNav in visual-tree order. If none
        // qualifies, target is null and nothing is focused.
        var target = _focusBeforeImport is { IsEffectivelyVisible: true } previous && TopLevel.GetTopLevel(previous) is not null
            ? previous
            : this.GetVisualDescendants().OfType<Control>().FirstOrDefault(control => control.Name is "SidebarNew" or "Nav" or "RailNav" && control.IsEffectivelyVisible);
        // Cleared so that a later import cannot restore focus to a stale control.
        _focusBeforeImport = null;
        target?.Focus();
    }

    /// <summary>⌘F: put the keyboard in the list's search box and select what it holds.</summary>
    void OnSearchFocusRequested(object? sender, EventArgs e)
    {
        // Reveal first, synchronously; the box is focused once layout has run.
        this.GetVisualDescendants().OfType<EntriesView>().FirstOrDefault()?.MakeSearchReachable();
        Dispatcher.UIThread.Post(() =>
        {
            var box = this.GetVisualDescendants().OfType<TextBox>().FirstOrDefault(b => b.Name == "ListSearch" && b.IsEffectivelyVisible);
            if (box is not null)
            {
                box.Focus();
                // Selecting the whole query means typing replaces it. If no visible ListSearch box
                // exists after layout, the request does nothing.
                box.SelectAll();
            }
        }, DispatcherPriority.Loaded);
    }

    /// <summary>Offer the file and show the matching cue in one step, because the judgment tells which.</summary>
    void OnDragOver(object? sender, DragEventArgs e)
    {
        // Answer the payload once, as a whole, never per item.
        e.Handled = true;
        var path = FileDragData.SinglePath(e.DataTransfer);
        // offer is null when there is no single path or no model, or when the judgment finds
        // nothing to offer.
        var offer = path is not null && _shell is { } shell ? _judged.Of(path, shell.OfferFile) : null;
        if (offer is null)
        {
            Cue.Hide();
            // A set is still a FILE payload: allowing makes the cursor say droppable and drop then lands NOWHERE. Refusing here is honest.
            var drag = path is not null && _shell is not null;
            e.DragEffects = drag ? DragDropEffects.Copy : DragDropEffects.None;
            return;
        }
        // Over the visible entry pane when the offer is about an item, else over the content area.
        Control anchor = offer.OnItem
            ? this.FindControl<Control>("ContentArea")!.GetVisualDescendants().OfType<ContentControl>().FirstOrDefault(pane => pane.Name == "EntryPane" && pane.IsEffectivelyVisible) ?? this
            : this.FindControl<Control>("ContentArea")!;
        Cue.Show(anchor, offer.Caption);
        e.DragEffects = DragDropEffects.Copy;
    }

    void OnDragLeave(object? sender, DragEventArgs e)
    {
        // Leave and drop both reset _judged and hide the cue, so no cue outlives the drag.
        _judged.Forget();
        Cue.Hide();
    }

    /// <summary>Act on the dropped file: take it when the shell offers to, refuse it otherwise.</summary>
    void OnDrop(object? sender, DragEventArgs e)
    {
        // The event ends here.
        e.Handled = true;
        _judged.Forget();
        Cue.Hide();
        // A set is refused before the offer is touched.
        if (FileDragData.SinglePath(e.DataTransfer) is not { } dropped || _shell is not { } shell)
        {
            return;
        }
        // The drop asks shell.OfferFile afresh rather than reusing the judgment from the
        // drag-over.
        if (shell.OfferFile(dropped) is { } offer)
        {
            offer.Take();
            return;
        }
        // Only a single file with no offer reaches RefuseFile. Multiple files, or no attached
        // model, return silently above.
        shell.RefuseFile(dropped);
    }
}
