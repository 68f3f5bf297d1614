/*
 * Brings a part into view when it is shown: a Border with OnShow set scrolls itself into view
 * when it becomes visible (Scrolls: only scrolls, without telling anyone), and Shown tells who
 * listens (the app menu, which gives the shown part the keyboard). TakeTheKeyboard focuses the
 * first control in it that takes focus.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace Qualelia.App.Controls;

/// <summary>Scrolls a part into view when it shows.</summary>
public static class ShowInView
{
    public static readonly AttachedProperty<bool> OnShowProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("OnShow", typeof(ShowInView));

    public static readonly AttachedProperty<bool> ScrollsProperty =
        AvaloniaProperty.RegisterAttached<Control, bool>("Scrolls", typeof(ShowInView));

    /// <summary>A part with OnShow came into view.</summary>
    public static event Action<Control>? Shown;

    static ShowInView()
    {
        Visual.IsVisibleProperty.Changed.AddClassHandler<Control>((control, e) =>
        {
            if (e.NewValue is not true || !(GetOnShow(control) || GetScrolls(control)))
                return;
            control.BringIntoView();
            if (GetOnShow(control))
                Shown?.Invoke(control);
        });
    }

    public static bool GetOnShow(Control control) => control.GetValue(OnShowProperty);
    public static void SetOnShow(Control control, bool value) => control.SetValue(OnShowProperty, value);
    public static bool GetScrolls(Control control) => control.GetValue(ScrollsProperty);
    public static void SetScrolls(Control control, bool value) => control.SetValue(ScrollsProperty, value);

    /// <summary>Gives the keyboard to the first control in <paramref name="part"/> that takes it.</summary>
    public static void TakeTheKeyboard(Control part) =>
        part.GetVisualDescendants().OfType<InputElement>().FirstOrDefault(element => element.Focusable && element.IsEffectivelyEnabled && element.IsEffectivelyVisible)?.Focus(NavigationMethod.Tab);
}
