/*
 * Builds the entries view; all behaviour comes from its markup bindings to EntriesViewModel, with
 * no logic here.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;
using Qualelia.Core;

namespace Qualelia.App.Views;

/// <summary>Code-beside for <see cref="EntriesView"/>.</summary>
internal sealed partial class EntriesView : UserControl
{
    public EntriesView()
    {
        // Loads the markup; named controls such as List exist only after this call.
        InitializeComponent();
    }
}
