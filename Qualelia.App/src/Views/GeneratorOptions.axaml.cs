/*
 * Code-behind for the generator settings panel; its behaviour comes from the markup's compiled
 * bindings to GeneratorViewModel.
 */
using Avalonia;
using Avalonia.Controls;

namespace Qualelia.App.Views;

/// <summary>The generator settings: characters (length and character sets) or words (count and separator).</summary>
sealed partial class GeneratorOptions : UserControl
{
    /// <summary>
    /// Loads the markup; without this call the control stays empty.
    /// </summary>
    public GeneratorOptions() => InitializeComponent();
}
