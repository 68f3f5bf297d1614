/*
 * Wires the terms dialog's behaviour: the Close button dismisses the window, and the scrolling
 * terms text receives keyboard focus once the window has opened.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Qualelia.App.Views;

internal sealed partial class TermsWindow : PromptWindow
{
    public TermsWindow()
    {
        InitializeComponent();
        FrameCard();
        // The markup sets IsCancel on this button, so Escape raises this same Click and one
        // handler covers both ways of closing.
        this.FindControl<Button>("Dismiss").Click += delegate(object _, RoutedEventArgs _)
        {
            Close();
        };
        // Focus on open — the scroll viewer's scrollable region gets the focus.
        var text = this.FindControl<ScrollViewer>("TermsText");
        Opened += delegate(object _, EventArgs _)
        {
            text.Focus();
        };
    }
}
