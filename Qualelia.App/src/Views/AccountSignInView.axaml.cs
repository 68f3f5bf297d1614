/*
 * Code-behind only loads the layout; behavior comes from XAML bindings to AccountSignInViewModel.
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

/// <summary>Sign in with a verification code you got by email.</summary>
internal sealed partial class AccountSignInView : UserControl
{
    /// <summary>
    /// Builds the controls declared in the matching XAML.
    /// </summary>
    public AccountSignInView() => InitializeComponent();
}
