/*
 * Code-behind for the diagnostics view: it gives the view model a callback that opens the terms
 * dialog modally over the hosting window. When the dialog closes, it copies the model's answer
 * onto the crash-report toggle and refocuses it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

// The terms dialog always goes over the window the toggle is in, so it can't
// open behind the app.
internal sealed partial class DiagnosticsView : UserControl
{
    /// <summary>
    /// Set only while a terms dialog is open, so a second request during that time is ignored.
    /// </summary>
    private TermsAgreementWindow? _agreeing;

    public DiagnosticsView()
    {
        InitializeComponent();
        // Reassigned on every data-context change, so a newly set view model also gets the
        // callback.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is DiagnosticsViewModel diag)
                diag.AskTerms = AskTerms;
        };
    }

    private void AskTerms(TermsAgreementViewModel terms)
    {
        // Nothing opens unless the view sits inside a Window.
        if (_agreeing is not null
            || TopLevel.GetTopLevel(this) is not Window window) return;
        _agreeing = new TermsAgreementWindow { DataContext = terms };
        _agreeing.Closed += (_, _) =>
        {
            _agreeing = null;
            // Put the answer on the toggle and bring keyboard focus back to it —
            // the dialog had it since the toggle lost it.
            var toggle = this.FindControl<ToggleSwitch>("SendCrashReports")!;
            toggle.IsChecked = (DataContext as DiagnosticsViewModel)?.SendCrashReports;
            // After the window's own focus restore.
            Dispatcher.UIThread.Post(() => toggle.Focus(), DispatcherPriority.Background);
        };
        // The returned task isn't awaited, so all follow-up work runs in the Closed handler.
        _agreeing.ShowDialog(window);
    }

    // If the view leaves the window under the dialog, the dialog goes with it.
    protected override void OnDetachedFromVisualTree(
        Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        _agreeing?.Close();
    }
}
