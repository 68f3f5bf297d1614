/*
 * Hosts a PromptViewModel's Deny and Allow buttons in a window that tracks its own activation and
 * reports it to the view model as IsInFront. A timestamp is taken when the window first comes in
 * front and cleared when it goes inactive. Handlers on the window's tunnel route see keys and
 * presses before the buttons do, so input aimed at Allow is swallowed while the prompt is unarmed
 * or before HasBeenInFront holds. Escape and, where the prompt allows it, Return are answered
 * through the view model. A derived window calls FrameCard once its content and Width are set,
 * wrapping the card in a PromptFrame that Opened later tells to Hold. A left press off any button
 * drags the window, and every close reports Closed to the view model.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// A window that presents a <see cref="PromptViewModel"/>: the deny-focused Deny/Allow buttons come with it, and a
/// click off the buttons moves the window, as on the system alert boxes.
/// </summary>
internal abstract class PromptWindow : Window
{
    /// <summary>
    /// How long the window must have been active before it counts as in front; before that, a click on the Allow
    /// answer is swallowed instead of answering.
    /// </summary>
    internal static readonly TimeSpan FrontDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>The style class every prompt window carries.</summary>
    internal const string Class = "prompt-window";

    /// <summary>The style class the window carries while it is inactive.</summary>
    private const string _inactive = "inactive";

    /// <summary>
    /// The space around the card the window leaves for the frame's shadow, on each side.
    /// </summary>
    private const double _shadowMargin = 24;

    /// <summary>When the window came to being in front, to count its coming forward as done after <see cref="FrontDelay"/>.</summary>
    private long? _frontSince;

    protected PromptWindow()
    {
        // Both defaults are settable properties, so the screen lookup and the drag can be replaced
        // after construction.
        OpensOn = ScreenItOpensOn;
        StartMove = BeginMoveDrag;
        Classes.Add(Class);

        // The alert's left to right reading and layout, whatever direction the rest of the user interface runs in;
        // the contents inherit it from the window, and a contents that wants its own direction sets one of its own.
        FlowDirection = FlowDirection.LeftToRight;

        Opened += (_, _) =>
        {
            // A window with no transparency behind it is styled as opaque instead.
            if (ActualTransparencyLevel == WindowTransparencyLevel.None)
            {
                Classes.Add("opaque");
            }

            (Content as PromptFrame)?.Hold();

            // The window title names the vault of the request, when there is one; a window without one keeps its
            // own title.
            if (DataContext is PromptViewModel { Vault: { } vault })
            {
                // For example, a title "Request" with vault "Work" becomes "Request, in Work".
                Title = $"{Title}, in {vault}";
            }

            // The focus styling follows the activation, so the window begins tinted where the platform left it
            // inactive, and the prompt is told whether it is in front once the window is.
            Classes.Set(_inactive, !IsActive);
            FocusDeny();
            // Only a window that is already active starts the front count here; otherwise the
            // Activated handler starts it.
            if (IsActive)
            {
                ComeInFront();
            }
        };

        Activated += (_, _) =>
        {
            Classes.Set(_inactive, false);
            FocusDeny();
            // When the stamp is already set, ComeInFront keeps the earlier one, so an activation
            // that follows Opened doesn't restart the delay.
            ComeInFront();
        };
        Deactivated += (_, _) =>
        {
            Classes.Set(_inactive, true);
            // Clearing the stamp means every return to the front waits the full FrontDelay again
            // before a click on Allow counts.
            _frontSince = null;
            SetInFront(false);
        };
        // On the tunnel route these handlers run on the window before the focused control sees the
        // input, so marking it handled here keeps a button from acting on it.
        AddHandler(KeyDownEvent, OnClaimKey, RoutingStrategies.Tunnel);

        // A key up that would click the Allow answer of an unarmed prompt is swallowed as well.
        AddHandler(KeyUpEvent, (_, e) => e.Handled |= PressesUnarmedAllow(e), RoutingStrategies.Tunnel);
        // The |= keeps an already handled press handled and adds only the case of a too-early
        // press whose source sits inside the Allow button.
        AddHandler(PointerPressedEvent, (_, e) =>
        {
            // A click on the Allow answer before the window has been in front long enough is swallowed.
            e.Handled |= HasBeenInFront is false && IsOnAllow(e.Source);
        }, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Takes the key down from the window's controls: a key that would click the Allow answer of an unarmed prompt
    /// is swallowed, Escape answers as the prompt says, and Return only where the prompt answers it.
    /// </summary>
    private void OnClaimKey(object? sender, KeyEventArgs e)
    {
        // The unarmed check comes first, so Return never answers through the prompt while it would
        // land on an unarmed Allow.
        if (PressesUnarmedAllow(e))
        {
            e.Handled = true;
            return;
        }

        // A held modifier, a missing view model or a null Requester leaves the key to the window's
        // controls.
        if (e.KeyModifiers is not KeyModifiers.None || DataContext is not PromptViewModel { Requester: not null } prompt)
        {
            return;
        }

        // Where the prompt doesn't answer Return, the key is left unhandled and reaches the
        // focused button as usual.
        if (e.Key is Key.Return && prompt.AnswersReturn)
        {
            prompt.Return();
            e.Handled = true;
        }
        else if (e.Key is Key.Escape)
        {
            prompt.Escape();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Whether the window has been in front for <see cref="FrontDelay"/>; false before it is in front, and again on
    /// the way back.
    /// </summary>
    internal bool HasBeenInFront => IsActive && _frontSince is { } since && TimeProvider.System.GetElapsedTime(since) >= FrontDelay;

    private void ComeInFront()
    {
        // Worked through with the 300 ms FrontDelay: a press 200 ms after the stamp is swallowed,
        // and one 300 ms after it passes, provided the window is still active.
        _frontSince ??= TimeProvider.System.GetTimestamp();
        SetInFront(true);
    }

    private void SetInFront(bool inFront)
    {
        // Without a PromptViewModel there is nothing to tell, and the call does nothing.
        if (DataContext is PromptViewModel prompt)
        {
            prompt.IsInFront = inFront;
        }
    }

    /// <summary>
    /// Whether the key is Return or Space, which click a focused button, landing on the Allow answer while the
    /// prompt isn't armed.
    /// </summary>
    private bool PressesUnarmedAllow(KeyEventArgs e)
    {
        // Return and Space click the focused button, so they are held off the Allow answer until the prompt is armed.
        var key = e.Key;
        // Any other key, or an armed prompt, is never held back here.
        if ((key is Key.Return || key is Key.Space) && DataContext is PromptViewModel { IsArmed: false })
        {
            // The key counts only when its source lies within the Allow button.
            return IsOnAllow(e.Source);
        }

        return false;
    }

    /// <summary>Whether the source is within the button that carries the prompt's Allow command.</summary>
    private bool IsOnAllow(object? source) => DataContext is PromptViewModel prompt &&
        source is Visual { } visual && visual.GetSelfAndVisualAncestors().OfType<Button>().FirstOrDefault() is { } button &&
        prompt.IsAllow(button.Command);

    /// <summary>
    /// The window's display area at the time it's asked for, or <see langword="null"/> when no display can be
    /// told apart.
    /// </summary>
    internal Func<ScreenArea?> OpensOn { get; set; }

    /// <summary>Starts moving the window.</summary>
    internal Action<PointerPressedEventArgs> StartMove { get; set; }

    /// <summary>
    /// Frames the window's card within the window: the card keeps the window's width less the shadow margins, and
    /// the window sizes to the frame around it.
    /// </summary>
    protected void FrameCard()
    {
        if (Content is Control card)
        {
            // For example, a window Width of 400 gives the card 352. The window's width is then
            // unset, so SizeToContent grows the window back around the frame and its margins.
            card.Width = Width - _shadowMargin * 2;
            Width = double.NaN;
            SizeToContent = SizeToContent.WidthAndHeight;

            // Content is cleared first so the card is no longer the window's content when
            // PromptFrame takes it in.
            Content = null;
            // The lambda reads OpensOn each time it is called, so the frame sees a replacement
            // made later.
            Content = new PromptFrame(card, () => OpensOn());
        }
    }

    /// <summary>
    /// The display area the window opens on, once there's a window to ask, or <see langword="null"/> when no
    /// display can be told apart.
    /// </summary>
    private ScreenArea? ScreenItOpensOn()
    {
        // A point on no display falls back to the primary display.
        if (Screens is { ScreenCount: > 0 } screens && (screens.ScreenFromPoint(Position) ?? screens.Primary) is { } screen)
        {
            return ScreenArea.Of(screen);
        }

        // No screens at all means no area can be given.
        return null;
    }

    /// <summary>
    /// Brings the window forward, restoring it when minimized, and puts the focus back on Deny.
    /// </summary>
    internal void BringForward()
    {
        if (WindowState is WindowState.Minimized)
        {
            // The window is restored before Activate so that it can come forward.
            WindowState = WindowState.Normal;
        }

        Activate();
        FocusDeny();
    }

    /// <summary>
    /// Focus goes to the control named Deny; when no such button is found, nothing happens.
    /// </summary>
    private void FocusDeny() => this.FindControl<Button>("Deny")?.Focus();

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        // The base call runs first so the check below sees whether a control has already handled
        // the press.
        base.OnPointerPressed(e);

        // A press anywhere in an inactive window brings it forward.
        if (!IsActive)
        {
            Activate();
        }

        // A press a control has already handled is left to it.
        if (e.Handled)
        {
            return;
        }

        // A left press that isn't on a button moves the window.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && !IsOnButton(e.GetPosition(this)))
        {
            // StartMove defaults to BeginMoveDrag, so the drag begins from this press.
            StartMove(e);
        }
    }

    /// <summary>Whether the press lands on a button of the window, where a click invokes it rather than moving the window.</summary>
    private bool IsOnButton(Point point) => this.InputHitTest(point) is Visual visual &&
        visual.GetSelfAndVisualAncestors().OfType<Button>().Any();

    protected override void OnClosed(EventArgs e)
    {
        // Completed on whichever close path this is, whether a command dismissed it or the platform closed it.
        (DataContext as PromptViewModel)?.Closed();

        // Closed is reported to the view model before the base close handling runs.
        base.OnClosed(e);
    }
}
