/*
 * Makes screen readers announce a control's sentence by copying it into a TextBlock with the
 * "live" class somewhere in the same top-level. Class handlers set up in the static constructor
 * call Queue for every control when its Says changes or it becomes visible. Queue posts at most
 * one Say per control to the dispatcher, guarded by the IsQueued attached flag. Say then writes
 * the control's current sentence into the live block, blanking it first when the text is the same,
 * so that it still changes. Clear empties the block, so a sentence said again is announced as new.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Qualelia.App.Controls;

/// <summary>
/// Says a control's sentence through its window's live text block. This happens when the sentence
/// changes or the control becomes visible. A screen reader then reads the change without the focus
/// moving.
/// </summary>
internal sealed class Announcer : AvaloniaObject
{
    /// <summary>The sentence to say when the control arrives.</summary>
    public static readonly AttachedProperty<string?> SaysProperty =
        AvaloniaProperty.RegisterAttached<Announcer, Control, string?>("Says");

    /// <summary>Whether an announcement for the control is already queued.</summary>
    private static readonly AttachedProperty<bool> _isQueuedProperty =
        AvaloniaProperty.RegisterAttached<Announcer, Control, bool>("IsQueued");

    static Announcer()
    {
        // These handlers cover every Control, so setting Says on a control is all it takes.
        SaysProperty.Changed.AddClassHandler<Control>((control, _) => Queue(control));
        Avalonia.Visual.IsVisibleProperty.Changed.AddClassHandler<Control>((control, change) =>
        {
            // Only a change to visible queues; hiding a control announces nothing.
            if (change.NewValue is true)
            {
                Queue(control);
            }
        });
    }

    /// <summary>Constructed by the framework, never directly.</summary>
    private Announcer()
    {
    }

    /// <summary>The recorded value.</summary>
    public static string? GetSays(Control control) => control.GetValue(SaysProperty);

    /// <summary>Sets the recorded value.</summary>
    public static void SetSays(Control control, string? value) => control.SetValue(SaysProperty, value);

    /// <summary>Clears the live hint on <paramref name="visual"/>, so the next transition renotifies.
    /// </summary>
    internal static void Clear(Avalonia.Visual visual)
    {
        // A top-level with no live block is left as it is.
        if (LiveText(visual) is { } text)
        {
            text.Text = string.Empty;
        }
    }

    /// <summary>A visual's live hint.</summary>
    /// <param name="visual">The visual.</param>
    /// <returns>The live hint.</returns>
    private static TextBlock? LiveText(Avalonia.Visual visual)
    {
        TopLevel? top = TopLevel.GetTopLevel(visual);
        // Returns null for a control not in a top-level; otherwise the first TextBlock with the
        // live class, found by walking the visual tree on each call.
        return top?.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault(text => text.Classes.Contains("live"));
    }

    /// <summary>
    /// Queues the announcement for <paramref name="control"/> at loaded priority. A control has at
    /// most one announcement queued, and the sentence current when it runs is the one said.
    /// </summary>
    private static void Queue(Control control)
    {
        // A blank sentence never queues. The flag folds several changes before the post runs into
        // one announcement.
        if (string.IsNullOrWhiteSpace(GetSays(control)) || control.GetValue(_isQueuedProperty))
        {
            return;
        }
        control.SetValue(_isQueuedProperty, true);
        // The post runs later on the UI thread, so the sentence read is whatever Says holds by
        // then, not the one that triggered the queue.
        Dispatcher.UIThread.Post(() => Say(control), DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Raises the announcement on the live hint of whichever window the control stands in.
    /// </summary>
    private static void Say(Control control)
    {
        // The flag is cleared before any early return, so a later change can queue again.
        control.SetValue(_isQueuedProperty, false);
        string? text = GetSays(control);
        // The announcement is dropped if the sentence is blank by then, the control is hidden, or
        // its top-level has no live block.
        if (string.IsNullOrWhiteSpace(text) || !control.IsEffectivelyVisible || LiveText(control) is not { } live)
        {
            return;
        }

        // The same sentence twice is still a transition, so a repeated announcement is cleared
        // before it is raised again.
        if (live.Text == text)
        {
            // Blanking first changes the text twice, so the sentence is announced again.
            live.Text = string.Empty;
        }
        live.Text = text;
    }
}
