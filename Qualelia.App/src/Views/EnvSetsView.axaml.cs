/*
 * Avalonia user control whose code-behind only loads its markup.
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

internal sealed partial class EnvSetsView : UserControl
{
    /// <summary>Constructs one environment sets view.</summary>
    public EnvSetsView()
    {
        // Builds the controls declared in the paired markup file.
        InitializeComponent();
    }
}
