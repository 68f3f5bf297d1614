/*
 * Code-behind only loads the layout; behavior comes from XAML bindings to ExportImportViewModel.
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

/// <summary>The import of another app's export, from reading it to what was imported.</summary>
internal sealed partial class ExportImportView : UserControl
{
    public ExportImportView() => InitializeComponent();
}
