/*
 * Code-behind only loads the layout; behavior comes from XAML bindings to KeePassImportViewModel.
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

/// <summary>The import of a KeePass database: its password, its groups and where they land, what was imported.</summary>
internal sealed partial class KeePassImportView : UserControl
{
    public KeePassImportView() => InitializeComponent();
}
