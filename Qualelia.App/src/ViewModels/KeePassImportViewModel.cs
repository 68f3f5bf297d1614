/*
 * A KeePass database chosen to import (File › Import from Another App, on a .kdbx): its password
 * is asked, the database is opened through the Core's KdbxImport, its groups are laid out as
 * ImportRowViewModel rows (each can be turned off or sent elsewhere), what is left out (the recycle
 * bin, rows turned off) is said, and the rows are copied into the vault through the session's
 * whole write. Cancel, Done and a lock close it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Notifications;
using Qualelia.App.Session;
using Qualelia.Core;
using Qualelia.Core.Import;

namespace Qualelia.App.ViewModels;

/// <summary>A KeePass database being imported into the open vault.</summary>
internal sealed partial class KeePassImportViewModel : ObservableObject, IDisposable
{
    private readonly AppVaultSession _session;
    private readonly string _path;
    private readonly Action<string> _announce;
    private KdbxImport? _import;
    private bool _closed;

    internal KeePassImportViewModel(AppVaultSession session, string path, ClipboardCountdown clipboard, Action<string> announce)
    {
        _session = session;
        _path = Path.GetFullPath(path);
        _announce = announce;
        Password = new SecretField(clipboard);
        _session.Locked += OnLocked;
    }

    internal event EventHandler? Closed;

    internal string FileName => ExportImportViewModel.Show(Path.GetFileName(_path));

    internal string Heading => Resources.Strings.ImportAKeePassDatabase;

    /// <summary>The database's password, never held as text here.</summary>
    internal SecretField Password { get; }

    /// <summary>One row per source group: where it lands and whether it is included.</summary>
    internal ObservableCollection<ImportRowViewModel> Rows { get; } = [];

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsAsking), nameof(IsPreviewing), nameof(IsImported))]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
    internal partial KeePassImportStep Step { get; private set; }

    internal bool IsAsking => Step == KeePassImportStep.Asking;

    internal bool IsPreviewing => Step == KeePassImportStep.Previewing;

    internal bool IsImported => Step == KeePassImportStep.Imported;

    [ObservableProperty]
    internal partial string Skipped { get; private set; } = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasMessage))]
    internal partial string Message { get; private set; } = string.Empty;

    internal bool HasMessage => Message.Length > 0;

    [ObservableProperty]
    internal partial string ImportedText { get; private set; } = string.Empty;

    /// <summary>Opens the database with the password typed, and lays out its groups.</summary>
    [RelayCommand]
    private void Open()
    {
        try
        {
            _import = KdbxImport.Open(_path, Password.Compose() ?? string.Empty);
        }
        catch (InvalidMasterPasswordException)
        {
            Message = $"That password does not open {FileName}. Try again.";
            return;
        }
        catch (VaultException refused)
        {
            Message = refused.Message;
            return;
        }

        Password.Clear();
        Message = string.Empty;
        foreach (var row in _import.Plan(null).Rows)
            Rows.Add(new ImportRowViewModel(row, Lay));
        Step = KeePassImportStep.Previewing;
        Lay();
    }

    private ImportPlan Plan() => new([.. Rows.Select(row => row.Row)], _import!.DefaultInto);

    /// <summary>Says what is left out and what stands in the way, after every change to a row.</summary>
    private void Lay()
    {
        if (_import is null || _session.Unlocked is not { } vault) return;
        var plan = Plan();
        var problems = _import.Problems(vault, plan);
        foreach (var row in Rows)
            row.Show(problems.FirstOrDefault(problem => problem.Index == row.Row.Index)?.Message ?? string.Empty,
                problems.Any(problem => problem.Index == row.Row.Index && problem.Blocks));
        var skipped = _import.Skipped(plan);
        Skipped = skipped.Count == 0 ? string.Empty
            : "Not imported: " + string.Join(", ", skipped.Select(skip => $"{ExportImportViewModel.Show(skip.SourceGroup)} ({ExportImportViewModel.Items(skip.EntryCount)})")) + ".";
        ConfirmCommand.NotifyCanExecuteChanged();
    }

    private bool CanConfirm() => IsPreviewing && Rows.Any(row => row.Include) && !Rows.Any(row => row.Include && row.Blocks);

    [RelayCommand(CanExecute = nameof(CanConfirm))]
    private void Confirm()
    {
        if (_import is not { } import) return;
        var plan = Plan();
        var result = _session.WriteWhole((vault, save) => import.Commit(vault, plan, save));
        if (result.Outcome != WriteOutcome.Saved)
        {
            Message = result.Problem("import it again") ?? string.Empty;
            return;
        }

        ImportedText = $"Imported {ExportImportViewModel.Items(result.Value!.Entries)} from {FileName}.";
        Step = KeePassImportStep.Imported;
    }

    [RelayCommand]
    private void Cancel() => Dispose();

    private void OnLocked(object? sender, VaultLockReason reason) => UiThread.Post(Dispose);

    public void Dispose()
    {
        if (_closed) return;
        _closed = true;
        _session.Locked -= OnLocked;
        Password.Dispose();
        if (IsImported) _announce(ImportedText);
        Closed?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>Where the KeePass import stands.</summary>
internal enum KeePassImportStep
{
    Asking,
    Previewing,
    Imported,
}
