/*
 * An attached integer counter that, each time it rises, schedules the element to scroll into view
 * and take keyboard focus once the dispatcher reaches Loaded priority.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace Qualelia.App.Controls;

/// <summary>Asks the element to take keyboard focus every time <see cref="RequestsProperty"/> goes up — one declaration for a
/// view model's focus demand.</summary>
internal sealed class FocusOn : AvaloniaObject
{
    public static readonly AttachedProperty<int> RequestsProperty =
        AvaloniaProperty.RegisterAttached<FocusOn, InputElement, int>("Requests");

    static FocusOn() => RequestsProperty.Changed.AddClassHandler<InputElement>(OnRequested);

    private FocusOn() { }

    public static int GetRequests(InputElement element) => element.GetValue(RequestsProperty);
    public static void SetRequests(InputElement element, int value) => element.SetValue(RequestsProperty, value);

    private static void OnRequested(InputElement element, AvaloniaPropertyChangedEventArgs change)
    {
        // A counter rather than a flag lets the same request repeat: 2 to 3 asks again, while 3 to
        // 0 resets it without focusing. From the default of 0, the first raise to 1 asks.
        if (change.OldValue is not int was || change.NewValue is not int now || now <= was)
        {
            return;   // only a raised count asks for focus
        }

        // The edits around it are unsettled when the request lands, so the focus waits for the queue to drain before it
        // reads the shape those edits built.
        Dispatcher.UIThread.Post(() =>
        {
            // Visibility is checked when the posted work runs rather than when the request came
            // in, so an element hidden in the meantime is skipped.
            if (element.IsEffectivelyVisible)
            {
                (element as Control)?.BringIntoView();
                element.Focus(NavigationMethod.Tab);
            }
        }, DispatcherPriority.Loaded);
    }
}
