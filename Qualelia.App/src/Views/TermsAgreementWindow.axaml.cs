/*
 * Wires the terms prompt's buttons: Deny only closes the window, while Agree runs the bound view
 * model's agree command, if any, and then closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// Prompt asking the user to agree to the terms of use. Refusing simply
/// closes the window.
/// </summary>
internal sealed partial class TermsAgreementWindow : PromptWindow
{
    public TermsAgreementWindow()
    {
        InitializeComponent();
        FrameCard();

        this.FindControl<Button>("Deny").Click += (_, _) => Close();
        this.FindControl<Button>("Agree").Click += (_, _) =>
        {
            (DataContext as TermsAgreementViewModel)?.AgreeCommand.Execute(null);
            // The window closes even when no view model is bound.
            Close();
        };
    }
}
