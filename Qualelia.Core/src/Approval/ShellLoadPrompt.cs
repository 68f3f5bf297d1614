/*
 * Builds the prompt shown before stored settings load into a shell: For cleans the preview names,
 * directory and shell for display, and records whether the shown directory differs from the raw
 * one, while DenyByDefault depends only on App.
 */
namespace Qualelia.Core.Approval;

public sealed record ShellLoadPrompt
{
    public const int MaximumDirectoryLength = 1_024;
    public const string HookName = "qualelia hook";

    public required string Project { get; init; }
    public required string Stage { get; init; }
    public required IReadOnlyList<string> Keys { get; init; }
    public IReadOnlyList<string> Entries { get; init; } = [];
    public required string Directory { get; init; }
    public required bool DirectoryWasAltered { get; init; }
    public required string Shell { get; init; }
    public string? App { get; init; }
    /// <summary>
    /// The set ignores case, so an App of "cursor" also denies by default; a null App never does.
    /// </summary>
    public bool DenyByDefault => App is not null && _editors.Contains(App);

    public IReadOnlyList<string> FileLines { get; init; } = [];
    public RequesterIdentity Identity { get; init; } = new(HookName, null, false);

    static readonly HashSet<string> _editors = new(StringComparer.OrdinalIgnoreCase)
    {
        "VS Code", "Visual Studio Code", "Visual Studio Code - Insiders", "Cursor"
    };

    public static ShellLoadPrompt For(EnvPreview preview, string directory, string shell, string? app)
    {
        ArgumentNullException.ThrowIfNull(preview);
        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(shell);

        // Newlines, returns and tabs become '\0' before sanitizing, and the text is capped at
        // MaximumDirectoryLength.
        var shownDirectory = DisplayTextSanitizer.Sanitize(
            directory.Replace('\n', '\0').Replace('\r', '\0').Replace('\t', '\0'),
            MaximumDirectoryLength).Text;

        return new()
        {
            Project = EntryNameSanitizer.Sanitize(preview.Project, EntryNameSanitizer.MaximumLength).Text,
            Stage = EntryNameSanitizer.Sanitize(preview.Profile, EntryNameSanitizer.MaximumLength).Text,
            Keys = preview.Keys,
            Entries = [.. preview.Keys.Select((key, i) =>
                ApprovalPrompt.Shown(i < preview.Sources.Count
                    ? preview.Sources[i].Entry
                    : new EntryName(EnvProfileNames.SetName(preview.Project, preview.Profile), key)))],
            Directory = shownDirectory,
            DirectoryWasAltered = !string.Equals(
                shownDirectory,
                directory,
                StringComparison.Ordinal),
            Shell = DisplayTextSanitizer.Sanitize(shell, DisplayTextSanitizer.MaximumLength).Text,
            App = app,
            Identity = RequesterIdentity.CurrentRunner(HookName) with { App = app }
        };
    }
}
