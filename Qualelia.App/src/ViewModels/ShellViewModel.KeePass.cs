/*
 * A KeePass database chosen in File › Import from Another App: the shell shows its import
 * (KeePassImportViewModel: the password, the groups and where they land) over the page until it
 * closes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Qualelia.App.ViewModels;

internal sealed partial class ShellViewModel
{
    /// <summary>A KeePass database being imported, over the page.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasKeePassImport))]
    internal partial KeePassImportViewModel? KeePassImporting { get; private set; }

    internal bool HasKeePassImport => KeePassImporting is not null;

    private void ImportKeePass(string path)
    {
        var import = new KeePassImportViewModel(Session, path, Clipboard, text => Notice = text);
        import.PropertyChanged += OnImported;
        import.Closed += (_, _) => { if (KeePassImporting == import) KeePassImporting = null; ImportCommand.NotifyCanExecuteChanged(); };
        KeePassImporting = import;
        ImportCommand.NotifyCanExecuteChanged();
    }
}
