/*
 * Moves the plain values of a folder's dotenv file into a vault stage in two phases. PrepareFile
 * reads the file, decodes it, plans the import and records a snapshot of the bytes, then settles
 * what to say about the committable .env.qualelia and git. Apply then works through four steps in
 * order: the vault, the reference file, git ignoring and deletion. Each step runs only if the
 * previous one succeeded, and the result names the steps done and the step that failed. Before
 * writing, the vault step re-checks both the file against the snapshot and the stage against the
 * shown rows. FolderEnvScan separately lists dotenv candidates in a folder and compares one file's
 * names with a stage's keys.
 */
using Qualelia.Core.Processes;
using System.Security.Cryptography;
using System.Text;

namespace Qualelia.Core.Projects;

/// <summary>
/// Done holds the steps completed, in order. Failed is the step that stopped the run, and Problem
/// is its message. Cleanup is set only when deleting the source was attempted.
/// </summary>
public sealed record FolderAdoptionResult(
    IReadOnlyList<FolderAdoptionStep> Done,
    FolderAdoptionStep? Failed,
    string Problem,
    SourceCleanup? Cleanup)
{
    public bool Succeeded => Failed is null;
}

public sealed class FolderAdoption
{
    /// <summary>
    /// The decoded text, kept so the vault write can re-plan from exactly what was shown rather
    /// than from a fresh read.
    /// </summary>
    private readonly string _text;
    /// <summary>
    /// Null only on instances built by Refused, which is how Apply and ImportOnly recognise them.
    /// </summary>
    private readonly SourceSnapshot? _read;
    private readonly IProcessRunner _git;
    /// <summary>
    /// The formatted reference-file text that Apply writes.
    /// </summary>
    private readonly string _references;
    private readonly string _fileName;

    /// <summary>
    /// The planned rows shown to the person; the vault write later requires a fresh plan to equal
    /// them row by row.
    /// </summary>
    public IReadOnlyList<EnvPasteRow> Rows { get; private init; } = [];

    private FolderAdoption(
        string dotEnvPath,
        string project,
        string stage,
        IProcessRunner git,
        string text,
        SourceSnapshot? read,
        string references)
    {
        // GetDirectoryName returns null for a root path, and then the path itself stands in as the
        // folder.
        Folder = Path.GetDirectoryName(dotEnvPath) ?? dotEnvPath;
        _fileName = Path.GetFileName(dotEnvPath);
        Project = project;
        Stage = stage;
        _git = git;
        _text = text;
        _read = read;
        _references = references;
    }

    public string Folder { get; }

    public string Project { get; }

    public string Stage { get; }

    public string DotEnvPath => Path.Combine(Folder, _fileName);

    public string ReferencePath => Path.Combine(Folder, ".env.qualelia");

    /// <summary>
    /// Blocks Apply. It is set both by any refusal from Refused and by a conflicting existing
    /// .env.qualelia.
    /// </summary>
    public string? Refusal { get; private init; }

    /// <summary>
    /// Blocks ImportOnly and is set only by Refused, so a conflicting .env.qualelia stops Apply but
    /// still lets the vault import run.
    /// </summary>
    public string? ImportRefusal { get; private init; }

    /// <summary>whether the .env.qualelia it promises does not already exist.</summary>
    public bool WritesReferenceFile { get; private init; }

    /// <summary>the repository this folder is part of, when there is one.</summary>
    public string? Repository { get; private init; }

    /// <summary>what to say about this folder's git state before the person answers.</summary>
    public FolderAdoptionWarnings Warnings { get; private init; }

    /// <summary>what adopting the .env in <paramref name="folder"/> would do, read from having done
    /// nothing: the folder, and .env in it.</summary>
    /// <remarks>folders must be absolute: a relative one is resolved against the desktop's own
    /// working directory, which is never the folder the person was pointed at.</remarks>
    public static FolderAdoption Prepare(Vault vault, string folder, string project, string stage,
        IProcessRunner? git = null)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);
        if (!Path.IsPathFullyQualified(folder) || !Directory.Exists(folder))
        {
            // The refusal keeps the path of the .env it would have read, so DotEnvPath still names
            // the expected file.
            return Refused(Path.Combine(folder, ".env"), project, stage, git ?? new SystemProcessRunner(),
                $"there is no folder at {folder}");
        }

        return PrepareFile(vault, Path.Combine(folder, ".env"), project, stage, git);
    }

    public static FolderAdoption PrepareFile(Vault vault, string dotenv, string project, string stage,
        IProcessRunner? git = null)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentException.ThrowIfNullOrEmpty(dotenv);
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(stage);
        git ??= new SystemProcessRunner();

        // Computed before the qualification check so the not-found message can name the folder.
        var folder = Path.GetDirectoryName(dotenv) ?? dotenv;
        if (!Path.IsPathFullyQualified(dotenv))
        {
            return Refused(dotenv, project, stage, git, $"there is no file at {dotenv}");
        }

        if (!DotEnvFile.TryRead(dotenv, out var bytes, out var fileFailure, out var fileProblem))
        {
            // "there is no .env" names the name; a person adopting .env.production should be told
            // about the file they asked about.
            var missing = string.Equals(Path.GetFileName(dotenv), ".env", StringComparison.Ordinal)
                ? $"there is no .env in {folder}"
                : $"there is no file at {dotenv}";
            return Refused(dotenv, project, stage, git,
                fileFailure == DotEnvFileFailure.Missing ? missing : $"{dotenv}: {fileProblem}");
        }

        // The snapshot is taken from the raw bytes before they are wiped, so the later
        // unchanged-check compares against the exact bytes read.
        var read = SourceSnapshot.Take(dotenv, bytes);
        var decoded = DotEnv.TryDecode(bytes, out var text, out var decodeProblem);
        CryptographicOperations.ZeroMemory(bytes);
        if (!decoded)
        {
            return Refused(dotenv, project, stage, git, $"{dotenv}: {decodeProblem}");
        }

        // The plan is made against the vault as it is now; its rows are what the person is shown
        // and later agrees to.
        var plan = EnvImport.PlanText(new EnvStore(vault), project, stage, text);
        if (plan.Refusal is not null)
        {
            return Refused(dotenv, project, stage, git, $"{dotenv}: {plan.Refusal}");
        }

        if (plan.RefusesAny)
        {
            // Every refused row's reason goes into one message, with duplicates removed. For
            // example, three rows refused for two distinct reasons give "path: reasonA; reasonB".
            var reasons = plan.Rows
                .Where(row => row.Change == EnvPasteChange.Refused)
                .Select(row => row.Reason!)
                .Distinct(StringComparer.Ordinal);
            return Refused(dotenv, project, stage, git, $"{dotenv}: {string.Join("; ", reasons)}");
        }

        // The reference file names the project and stage being adopted and the keys of the rows,
        // never the vault.
        IReadOnlyList<string> references = [.. plan.Rows.Select(row => row.Key)];
        // The reference text is formatted up front so an existing file can be compared against it
        // byte for byte.
        var referenceText = EnvReferenceFile.Format(project, stage, references, ".env.qualelia");
        var path = Path.Combine(folder, ".env.qualelia");

        var write = true;
        string? refusal = null;
        // A directory with the reference file's name also takes this path, and failing to read it
        // becomes a refusal.
        if (File.Exists(path) || Directory.Exists(path))
        {
            if (!DotEnvFile.TryRead(path, out var heldBytes, out _, out var heldProblem))
            {
                // A .env.qualelia the tool cannot read is not replaced — it might be someone's, or
                // a half-written one a person is fixing by hand.
                refusal = $"{path} is already there and could not be read ({heldProblem})";
            }
            else if (!heldBytes.AsSpan().SequenceEqual(Encoding.UTF8.GetBytes(referenceText)))
            {
                refusal = $"{path} is already there with other contents, and qualelia never writes over it";
            }

            write = false; // kept either way
        }

        // Repository is null outside a repository, and then no git warnings are raised.
        var state = GitIgnore.Inspect(dotenv, git);

        var warnings = FolderAdoptionWarnings.None;
        if (state.Repository is not null)
        {
            // The reference file is inspected separately because warning about it depends on its
            // own ignore state, not on the source's.
            var referenceState = GitIgnore.Inspect(path, git);
            if (state.Tracked == true)
            {
                warnings |= FolderAdoptionWarnings.DotEnvTracked;
            }

            if (referenceState.Ignored == true)
            {
                warnings |= FolderAdoptionWarnings.ReferenceFileIgnored;
            }

            // A null Tracked or Ignored is taken as git being unable to answer. The flags combine,
            // so a tracked source whose reference check returned null yields SourceTracked |
            // GitUnavailable.
            if (state.Tracked is null || referenceState.Ignored is null)
            {
                warnings |= FolderAdoptionWarnings.GitUnchecked;
            }
        }

        return new FolderAdoption(dotenv, project, stage, git, text, read, referenceText)
        {
            Refusal = refusal,
            Rows = plan.Rows,
            WritesReferenceFile = write,
            Repository = state.Repository,
            Warnings = warnings,
        };
    }

    /// <summary>the store half of adopting the folder: nothing on disk is touched, because the
    /// store and the disk fail independently.</summary>
    public FolderAdoptionResult ImportOnly(VaultWriter writeVault)
    {
        ArgumentNullException.ThrowIfNull(writeVault);

        // Only a refusal from Refused stops the import here; a reference-file conflict does not.
        if (ImportRefusal is not null || _read is null)
        {
            return new([], FolderAdoptionStep.Vault, ImportRefusal ?? string.Empty, null);
        }

        var failure = WriteVault(writeVault);
        return failure is null
            ? new([FolderAdoptionStep.Vault], null, string.Empty, null)
            : new([], FolderAdoptionStep.Vault, failure, null);
    }

    public FolderAdoptionResult Apply(VaultWriter writeVault, bool deleteDotEnv)
    {
        ArgumentNullException.ThrowIfNull(writeVault);

        var done = new List<FolderAdoptionStep>();
        // Every step after the vault depends on it, so any refusal stops the run before anything
        // is written.
        if (Refusal is not null || _read is null)
        {
            return new(done, FolderAdoptionStep.Vault, Refusal ?? string.Empty, null);
        }

        var failure = WriteVault(writeVault);
        if (failure is not null)
        {
            return new(done, FolderAdoptionStep.Vault, failure, null);
        }

        done.Add(FolderAdoptionStep.Vault);

        // When the identical reference file is already there, nothing is written, yet the step
        // still counts as done.
        if (WritesReferenceFile && !EnvReferenceFile.TryWrite(ReferencePath, _references, false, out var referenceProblem))
        {
            return new(done, FolderAdoptionStep.ReferenceFile, referenceProblem, null);
        }

        done.Add(FolderAdoptionStep.ReferenceFile);

        // Inside a repository the source dotenv is kept out of it while it is still on disk.
        if (Repository is not null)
        {
            // Only a Failed outcome stops the run; any other outcome counts the step as done.
            if (GitIgnore.EnsureIgnored(Folder, _fileName, _git, out var ignoreProblem) is GitIgnoreOutcome.Failed)
            {
                return new(done, FolderAdoptionStep.GitIgnore, Path.Combine(Folder, ".gitignore") + ": " + ignoreProblem, null);
            }

            done.Add(FolderAdoptionStep.GitIgnore);
        }

        if (!deleteDotEnv)
        {
            return new(done, null, string.Empty, null);
        }

        // Deletion goes through the snapshot, so a file edited since it was read is kept rather
        // than lost.
        var cleanup = _read.DeleteIfUnchanged(DotEnvPath, out var cleanupProblem);
        switch (cleanup)
        {
            case SourceCleanup.Deleted:
            // A file already gone counts the same as one deleted, since either way the source is
            // off disk.
            case SourceCleanup.Missing:
                return new([.. done, FolderAdoptionStep.DeleteDotEnv], null, string.Empty, cleanup);
            case SourceCleanup.Changed:
                return new(done, FolderAdoptionStep.DeleteDotEnv,
                    $"{DotEnvPath} changed after qualelia read it, so it was kept", cleanup);
            // Here cleanupProblem carries the place the file was left at, which the message
            // reports.
            case SourceCleanup.Stranded:
                return new(done, FolderAdoptionStep.DeleteDotEnv,
                    $"{DotEnvPath} could not be removed and is now at {cleanupProblem}", cleanup);
            // Any other outcome means the file could not be compared with what was read, so it is
            // kept.
            default:
                return new(done, FolderAdoptionStep.DeleteDotEnv,
                    $"{DotEnvPath} was kept: qualelia could not check that it still holds what was read ({cleanupProblem})",
                    cleanup);
        }
    }

    private string? WriteVault(VaultWriter writeVault)
    {
        // The rows are what the person agreed to, so the stage is written from those and nothing
        // else. If the file changed between the check and here, writing the fresh rows would
        // silently promote a value nobody agreed to; anything else is reported and the stage kept.
        if (_read is null || !_read.Matches(DotEnvPath))
        {
            return $"{DotEnvPath} changed after qualelia read it, so nothing was moved; look at it again";
        }

        // Set inside the callback and returned when the writer yields null. It stays null when
        // there is nothing to write, which callers treat as success.
        string? stopped = null;

        return writeVault(vault =>
        {
            var store = new EnvStore(vault);
            // Re-planned against the store as it is now: the agreed change must still be an
            // addition or a replacement, with the same value.
            var replanned = EnvImport.PlanText(store, Project, Stage, _text);
            // Another writer may have changed the stage since Prepare ran. A refusal or any row
            // that differs means the agreed change no longer holds, and nothing is written.
            if (replanned.Refusal is not null
                || replanned.RefusesAny
                || !replanned.Rows.SequenceEqual(Rows))
            {
                stopped = $"'{Project}/{Stage}' changed since this was shown, so nothing was moved; look at it again";
                return false;
            }

            // Rows that all leave the stage as it is give no write; returning false with stopped
            // still null reports success.
            if (!replanned.WritesAnything)
            {
                return false;
            }

            // The problem from TryApply becomes the step's message.
            if (!store.TryApply(replanned.Write, out var problem))
            {
                stopped = problem!;
                return false;
            }

            return true;
        }) ?? stopped;
    }

    /// <summary>
    /// Text and references are empty and the snapshot is null. Both refusals get the same message
    /// so that Apply and ImportOnly each stop at the vault step.
    /// </summary>
    private static FolderAdoption Refused(
        string dotenv,
        string project,
        string stage,
        IProcessRunner git,
        string refusal) =>
        new(dotenv, project, stage, git, string.Empty, null, string.Empty) { Refusal = refusal, ImportRefusal = refusal };
}

/// <summary>what a folder's local dotenv holds, by name, against the keys already in a stage.</summary>
public sealed record FolderEnvScan(
    string DotEnvPath,
    FolderEnvState State,
    IReadOnlyList<string> NotInStage,
    IReadOnlyList<string> InStage,
    string Problem)
{
    /// <summary>the name every configuration framework reads.</summary>
    public const string DotEnvName = ".env";

    /// <summary>every dotenv the tool sees in a folder: <c>.env</c> and the per-framework families.</summary>
    /// <remarks>
    /// <c>.env</c> comes first. <c>.env.qualelia</c> itself is not one: it carries no values.
    /// </remarks>
    public static IReadOnlyList<string> Candidates(string folder)
    {
        ArgumentNullException.ThrowIfNull(folder);
        try
        {
            // The pattern also matches names such as .envrc, which the filter removes. For
            // .env.production, .env, .env.qualelia and .envrc the result is [.env,
            // .env.production].
            return Directory.EnumerateFiles(folder, DotEnvName + "*", SearchOption.TopDirectoryOnly)
                .Where(path =>
                {
                    var file = Path.GetFileName(path);
                    return (string.Equals(file, DotEnvName, StringComparison.Ordinal)
                            || file.StartsWith(DotEnvName + ".", StringComparison.Ordinal))
                        && !string.Equals(file, ".env.qualelia", StringComparison.Ordinal);
                })
                .OrderBy(path => string.Equals(Path.GetFileName(path), DotEnvName, StringComparison.Ordinal) ? 0 : 1)
                .ThenBy(path => Path.GetFileName(path), StringComparer.Ordinal)
                .ToList();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // A folder that is missing, inaccessible or given as an invalid path yields no
            // candidates instead of throwing.
            return [];
        }
    }

    /// <summary>there is something to look at: a readable plain .env that holds a stage value.</summary>
    public bool OffersMove => State == FolderEnvState.Plain && NotInStage.Count > 0;

    /// <summary>reads <paramref name="folder"/>'s .env against the keys already stored under
    /// its stage, and reports which of its names the stage holds.</summary>
    /// <remarks>
    /// Only names are reported, never a value from the file. The read goes through
    /// <see cref="DotEnvFile"/> and is decoded explicitly.
    /// </remarks>
    public static FolderEnvScan Scan(string folder, IEnumerable<string> stageKeys)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);
        ArgumentNullException.ThrowIfNull(stageKeys);

        var path = Path.Combine(folder, DotEnvName);
        // A missing file is state None with an empty problem; any other read failure is Unreadable
        // and carries the read problem.
        if (!DotEnvFile.TryRead(path, out var bytes, out var readFailure, out var readProblem))
        {
            return readFailure == DotEnvFileFailure.Missing
                ? new FolderEnvScan(path, FolderEnvState.None, [], [], string.Empty)
                : new FolderEnvScan(path, FolderEnvState.Unreadable, [], [], readProblem!);
        }

        // The finally wipes the bytes on every return path, including decode and parse failures.
        try
        {
            if (!DotEnv.TryDecode(bytes, out var text, out var decodeProblem))
            {
                return new(path, FolderEnvState.Unreadable, [], [], decodeProblem!);
            }

            if (!DotEnv.TryParse(text, out var env))
            {
                // A parse failure reports all of its problem messages joined by "; ".
                return new FolderEnvScan(path, FolderEnvState.Unreadable, [], [],
                    string.Join("; ", env.Problems.Select(problem => problem.Message)));
            }

            if (env.Variables.Any(variable => variable.Value.StartsWith("kp://", StringComparison.Ordinal)))
            {
                return new FolderEnvScan(path, FolderEnvState.References, [], [], string.Empty);
            }

            // Names match stage keys exactly, by ordinal comparison. NotInStage and InStage keep
            // the order the names have in the file.
            var held = stageKeys.ToHashSet(StringComparer.Ordinal);
            var names = env.Variables.Select(variable => variable.Key).ToList();
            return new FolderEnvScan(
                path,
                FolderEnvState.Plain,
                [.. names.Where(name => !held.Contains(name))],
                [.. names.Where(held.Contains)],
                string.Empty);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(bytes);
        }
    }
}
