/*
 * Shows a link that opens the bound terms in a modal dialog owned by the hosting window, and a
 * link that launches the source repository; one field tracks that dialog, is cleared on close and
 * closes it on detach.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Qualelia.Core.Terms;

namespace Qualelia.App.Views;

/// <summary>
/// A compact "Read the terms" link: opens the full terms text in a dialog
/// parented to the owning window, regardless of which window hosts it.
/// </summary>
internal sealed partial class TermsLink : UserControl
{
    private TermsWindow? _open;

    public TermsLink()
    {
        InitializeComponent();
        var link = this.FindControl<Button>("OpenTerms");
        link.Click += (_, _) => Open(link);
        this.FindControl<Button>("OpenSourceCode").Click += (_, _) => OpenSource();
    }

    /// <summary>Opens the public source repository in the browser.</summary>
    private void OpenSource()
    {
        if (TopLevel.GetTopLevel(this) is { } owner)
        {
            new PlatformWebLauncher(owner).OpenAsync(new Uri("https://code.example/qualelia"));
        }
    }

    private void Open(Button link)
    {
        // Does nothing if a dialog is already open, the data context is not terms, or no Window
        // hosts the control.
        if (_open is not null || DataContext is not TermsOfUse
            || TopLevel.GetTopLevel(this) is not Window owner)
        {
            return;
        }

        _open = new TermsWindow { DataContext = DataContext };
        _open.Closed += (_, _) =>
        {
            _open = null;
            // Posting defers refocusing the link until after the Closed handler returns.
            Dispatcher.UIThread.Post(() => link.Focus(), DispatcherPriority.Background);
        };
        _open.ShowDialog(owner);
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        // Closes any open dialog; its Closed handler then clears the field.
        _open?.Close();
    }
}
