/*
 * Builds the "Copy as…" actions for one entry's variables from an AppVaultSession, a
 * ClipboardCountdown and delegates the caller supplies. Stage, folder and command are read through
 * functions at the moment of use. Variable names arrive only through Refresh, and run-command
 * state is re-announced only through Changed, which the caller must call whenever the path or
 * command moves. Copying values may take two steps: CopyDotEnvAsync may only raise
 * IsConfirmingCopy, and ConfirmCopyAsync or CancelCopyCommand ends that question. Outcomes go to
 * the report delegate in place, except a written export, which is announced as a toast.
 */
using System.Collections.Generic;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Clipboard;
using Qualelia.App.Session;
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

/// <summary>
/// The "Copy as…" menu on an entry that holds environment variables. It offers the run command
/// to paste into a terminal, the variables as a .env copy behind a confirmation where the vault
/// asks for one, and a references file that names the variables without holding any value.
/// </summary>
/// <remarks>
/// Values are read only at the moment a copy or an export is made, so nothing here is held for
/// a timer to time out. What remains in memory after a .env copy is the clipboard's, for the
/// clipboard's countdown, exactly as for any copied password.
/// </remarks>
internal sealed partial class EnvCopyMenu : ObservableObject
{
    /// <summary>
    /// Setting this flag opens the question: it refreshes CopyQuestion, disables CopyDotEnvCommand
    /// and enables ConfirmCopyCommand and CancelCopyCommand. Clearing it reverses all three.
    /// </summary>
    [global::CommunityToolkit.Mvvm.ComponentModel.ObservablePropertyAttribute]
    [global::CommunityToolkit.Mvvm.ComponentModel.NotifyPropertyChangedForAttribute(nameof(CopyQuestion))]
    [global::CommunityToolkit.Mvvm.ComponentModel.NotifyCanExecuteChangedForAttribute(nameof(CopyDotEnvCommand))]
    [global::CommunityToolkit.Mvvm.ComponentModel.NotifyCanExecuteChangedForAttribute(nameof(ConfirmCopyCommand))]
    [global::CommunityToolkit.Mvvm.ComponentModel.NotifyCanExecuteChangedForAttribute(nameof(CancelCopyCommand))]
    internal partial bool IsConfirmingCopy { get; private set; }

    private readonly AppVaultSession _session;
    private readonly ClipboardCountdown _clipboard;
    private readonly IVaultFilePicker? _picker;
    private readonly Action<string?> _report;
    private readonly Action<string, ToastTone> _announce;
    /// <summary>
    /// Read each time it is needed rather than stored, so questions, previews and copies use the
    /// stage the view shows now.
    /// </summary>
    private readonly Func<string> _stage;
    private readonly Func<string> _folder;
    private readonly Func<string?> _command;

    /// <summary>
    /// Empty until the first Refresh, so HasVariables is false and the commands that need variables
    /// stay disabled.
    /// </summary>
    private IReadOnlyList<string> _referenceKeys = [];

    /// <remarks>
    /// Whether the project's name is found somewhere else, which decides whether the run command
    /// names the vault. Answers no until a view sets it.
    /// </remarks>
    internal Func<string, bool> ProjectElsewhere { get; set; } = static _ => false;

    internal EnvCopyMenu(
        AppVaultSession session,
        ClipboardCountdown clipboard,
        string project,
        Func<string> stage,
        Func<string> folder,
        Func<string?> command,
        IVaultFilePicker? picker,
        Action<string?> report,
        Action<string, ToastTone> announce)
    {
        _session = session;
        _clipboard = clipboard;
        Project = project;
        _stage = stage;
        _folder = folder;
        _command = command;
        _picker = picker;
        _report = report;
        _announce = announce;

        // Exporting needs a file picker, so a menu built without one never enables the export.
        ExportReferencesCommand = new AsyncRelayCommand(ExportReferencesAsync, () => _picker is not null);

        // Disabled while a question is open, so a second click cannot stack another confirmation
        // on the first.
        CopyDotEnvCommand = new AsyncRelayCommand(CopyDotEnvAsync, () => HasVariables && !IsConfirmingCopy);
        ConfirmCopyCommand = new AsyncRelayCommand(ConfirmCopyAsync, () => IsConfirmingCopy);
        CancelCopyCommand = new RelayCommand(() => IsConfirmingCopy = false, () => IsConfirmingCopy);
        CopyReferencesCommand = new AsyncRelayCommand(CopyReferencesAsync, () => HasVariables);
    }

    /// <summary>Whether this stage defines any variables.</summary>
    internal bool HasVariables => _referenceKeys.Count > 0;

    internal AsyncRelayCommand CopyDotEnvCommand { get; }

    internal AsyncRelayCommand ConfirmCopyCommand { get; }

    internal RelayCommand CancelCopyCommand { get; }

    internal AsyncRelayCommand CopyReferencesCommand { get; }

    /// <summary>
    /// Says how many secrets are about to land in the clipboard, and for which stage, before
    /// they do.
    /// </summary>
    internal string CopyQuestion =>
        UseText.CopyProtected(EntryNameSanitizer.Sanitize(_stage(), EntryNameSanitizer.MaximumLength).Text, _referenceKeys.Count);

    /// <summary>The entry's name as stored.</summary>
    private string Project { get; }

    /// <summary>
    /// Sanitised on every read to at most 128 characters for labels and messages. Project itself
    /// stays as stored for vault calls.
    /// </summary>
    private string DisplayName => EntryNameSanitizer.Sanitize(Project, EntryNameSanitizer.MaximumLength).Text;

    /// <summary>
    /// Raised after the run command is copied, so the caller can close its view and leave the
    /// terminal the focus. Null in a caller that has nothing to close.
    /// </summary>
    internal Action? RunCommandCopied { get; set; }

    /// <summary>
    /// The line that runs the entry's command with this stage's variables. Null where the vault
    /// has no path yet, because then there is nothing for the line to name, and where the line
    /// cannot be spelled safely.
    /// </summary>
    /// <remarks>
    /// The command is the one the entry is written to run, copied as written with "npm start"
    /// standing in until it chooses one.
    /// </remarks>
    internal string? RunCommand
    {
        get
        {
            string? vault = _session.VaultPath;
            // No vault path gives no command, and HasRunCommand follows it.
            if (vault is null)
            {
                return null;
            }

            // NamesVault uses the vault path, the session's home and ProjectElsewhere to decide
            // whether the line must name the vault. When it need not, For is given null in the
            // vault's place.
            bool everywhere = CopiedRunCommand.NamesVault(vault, _session.Home, ProjectElsewhere(Project));
            // For may itself return null. That null is passed on and leaves the command
            // uncopyable, as a missing path does.
            return CopiedRunCommand.For(everywhere ? vault : null, Project, _stage(), _command() ?? "npm start");
        }
    }

    internal bool HasRunCommand => RunCommand is not null;

    /// <remarks>The reason HasRunCommand is false, shown where the command would sit rather than left blank.</remarks>
    internal string RunCommandNote
    {
        get
        {
            if (HasRunCommand)
            {
                return string.Empty;
            }

            // When the entry's name alone is copyable on this platform, the note puts the blame on
            // the vault's path. Otherwise it asks for the name to change.
            return CopiedRunCommand.IsCopyable(Project, OperatingSystem.IsWindows())
                ? "This vault's file path holds characters a terminal could run or change, so qualelia offers no command to copy. Move or rename the vault file to copy one."
                : "This environment's name holds characters a terminal could run, so qualelia offers no command to copy. Rename the environment to copy one.";
        }
    }

    /// <summary>The file's exact contents, for what the submenu says the export writes.</summary>
    internal string ReferencePreview =>
        EnvReferenceFile.Format(Project, _stage(), _referenceKeys, ".env.qualelia");

    internal AsyncRelayCommand ExportReferencesCommand { get; }

    /// <summary>
    /// Takes the variable names the view read for the current stage and drops any pending
    /// confirmation, so an answer about one stage is never carried to another's.
    /// </summary>
    internal void Refresh(IReadOnlyList<string> referenceKeys)
    {
        // The new names replace the old list and any open question is dropped. Everything derived
        // from the list is then re-announced, so the preview and the two variable commands update.
        _referenceKeys = referenceKeys;
        IsConfirmingCopy = false;
        OnPropertyChanged(nameof(ReferencePreview));
        OnPropertyChanged(nameof(HasVariables));
        CopyDotEnvCommand.NotifyCanExecuteChanged();
        CopyReferencesCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// The vault's path or the entry's command can change without the entry being re-selected,
    /// so anything that changes them must say so here.
    /// </summary>
    internal void Changed()
    {
        OnPropertyChanged(nameof(RunCommand));
        OnPropertyChanged(nameof(HasRunCommand));
        OnPropertyChanged(nameof(RunCommandNote));
        OnPropertyChanged(nameof(ReferencePreview));
        // CopyRunCommandCommand is generated from the RelayCommand attribute below, and its
        // CanExecute reads HasRunCommand, so it must be told here.
        CopyRunCommandCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Writes the references file to <paramref name="path"/>. <paramref name="replace"/> is the
    /// explicit consent <see cref="EnvReferenceExport"/> demands before overwriting anything.
    /// The names are read at the moment of the write and nowhere else.
    /// </summary>
    internal string ExportReferences(string path, bool replace = false) => Export(path, replace, out _);

    private string Export(string path, bool replace, out bool written)
    {
        ArgumentNullException.ThrowIfNull(path);
        // Set to false first, so every early return reports that nothing was written.
        written = false;

        Vault? vault = _session.Unlocked;
        if (vault is null)
        {
            return "The vault is locked. Unlock it, then try again.";
        }

        // The full path is what is checked against the vault and what is said back.
        string file = Path.GetFullPath(path);
        // One message serves both refusals: the overwrite rule here and the Unwritable outcome
        // below.
        string vaultRefusal = file + " is a vault, so nothing was written. Choose another file.";
        if (VaultOverwriteRule.Check(vault.Path, file) != VaultOverwrite.None)
        {
            return vaultRefusal;
        }

        // Without consent to replace, an existing file is left alone.
        if (File.Exists(file) && replace is false)
        {
            return $"{file} already exists, so nothing was written. Replace it to overwrite it.";
        }

        // The stage is read once and used for both the write and the message, so the two cannot
        // name different stages.
        string stage = _stage();
        var export = EnvReferenceExport.Run(vault, Project, stage, file, replace);
        // Only Written counts as written. Every other outcome leaves the caller reporting in place.
        written = export.Outcome is EnvReferenceExportOutcome.Written;

        // A count of 1 reads "1 reference" and a count of 3 reads "3 references". Trailing periods
        // are trimmed from the problems, so the sentences joined after them do not double the
        // stop.
        return export.Outcome switch
        {
            EnvReferenceExportOutcome.Written => $"Wrote {(export.Count == 1 ? "1 reference" : $"{export.Count} references")} to {file}. It holds no value and is safe to commit.",

            // `NoProject` or `NoProfile` means the entry left between the click and the write.
            EnvReferenceExportOutcome.NoProject or EnvReferenceExportOutcome.NoProfile
                => $"{DisplayName}/{stage} has no variables yet, so nothing was written.",
            EnvReferenceExportOutcome.Refused => $"{EntryNameSanitizer.SanitizeProse(export.Problem, 1024).Text.TrimEnd('.')}. Nothing was written. Correct that, then export again.",
            EnvReferenceExportOutcome.Unwritable when !replace && System.IO.File.Exists(file) => vaultRefusal,
            _ => $"{file} could not be written: {export.Problem?.TrimEnd('.')}. Choose another place.",
        };
    }

    private async Task ExportReferencesAsync()
    {
        if (_picker is null)
        {
            return;
        }

        // The picker opens in the caller's folder with .env.qualelia as the name. A null path ends
        // here with nothing reported.
        string? path = await _picker.PickReferenceFileAsync(".env.qualelia", _folder()).ConfigureAwait(true);
        if (path is null)
        {
            return;
        }

        // Passes replace: true, so an existing file at the chosen path is replaced, still subject
        // to the vault check inside Export.
        string message = Export(path, replace: true, out bool written);
        if (written)
        {
            // Success clears any earlier in-place report and announces itself as a toast. A
            // failure stays in place for the user to read.
            _report(null);
            _announce(message, ToastTone.Success);
        }
        else
        {
            _report(message);
        }
    }

    private async Task CopyDotEnvAsync()
    {
        Vault? vault = _session.Unlocked;
        if (vault is null)
        {
            _report("The vault is locked. Unlock it, then try again.");
            return;
        }

        // Asks first where the vault says this copy should be confirmed.
        if (EnvDotEnvCopy.AsksFirst(vault, Project, _stage()))
        {
            // Only the question is raised here. No value is read until ConfirmCopyAsync runs.
            IsConfirmingCopy = true;
            return;
        }

        await CopyValuesAsync().ConfigureAwait(true);
    }

    private async Task ConfirmCopyAsync()
    {
        // Cleared before the copy, so the buttons reset even when the copy reports a problem.
        IsConfirmingCopy = false;
        await CopyValuesAsync().ConfigureAwait(true);
    }

    private async Task CopyValuesAsync()
    {
        // Checked again because the vault can lock while the question is open.
        Vault? vault = _session.Unlocked;
        if (vault is null)
        {
            _report("The vault is locked. Unlock it, then try again.");
            return;
        }

        // Read once, so the formatted values and the clipboard label name the same stage. The
        // formatted copy is disposed as the method returns, after the clipboard call has finished.
        string stage = _stage();
        using EnvDotEnvCopy copy = EnvDotEnvCopy.Format(vault, Project, stage, _session.Clock);

        // Disposed once the copy is done, so the formatted bytes do not outlive this method.
        SecretBuffer? text = copy.Text;

        if (text is null)
        {
            // Reported in place rather than through the clipboard, because the clipboard never
            // held this copy.
            _report(DisplayTextSanitizer.Sanitize(
                $"Nothing was copied: {copy.Refusal?.TrimEnd('.')}. Correct that, then copy again.",
                2048).Text);
            return;
        }

        // A successful copy clears any earlier refusal. Its clipboard label reads like "App/dev
        // .env", with both names sanitised.
        _report(null);
        await _clipboard.CopyAsync(new string(text.Value), $"{DisplayName}/{EntryNameSanitizer.Sanitize(stage, EntryNameSanitizer.MaximumLength).Text} .env").ConfigureAwait(true);
    }

    private async Task CopyReferencesAsync()
    {
        // Nothing reads a value, nothing is secret: it is the file the export writes.
        _report(null);
        // Copies exactly the preview text, so what is pasted matches what an export would write.
        await _clipboard.CopyPlainAsync(ReferencePreview, ".env.qualelia").ConfigureAwait(true);
    }

    /// <summary>Copies the run line to paste and run into any terminal for this entry.</summary>
    [RelayCommand(CanExecute = nameof(HasRunCommand))]
    private async Task CopyRunCommandAsync()
    {
        // Read again at click time because the path or command may have moved since CanExecute was
        // last evaluated. A null ends here without copying or raising RunCommandCopied.
        string? command = RunCommand;
        if (command is not null)
        {
            await _clipboard.CopyPlainAsync(command, "Run command").ConfigureAwait(true);
            RunCommandCopied?.Invoke();
        }
    }
}
