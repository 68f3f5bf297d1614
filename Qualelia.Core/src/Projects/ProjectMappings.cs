/*
 * Which folder each project of each vault runs in, and the stage that folder uses, kept in the
 * home's projects.json. A missing file is no mappings; a file that does not read is reported and
 * left alone. Each change returns a new list, which Save writes whole through AtomicFile.
 */
using System.Text.Json;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Projects;

/// <summary>One project's folder in one vault, and the stage the folder uses ("dev" unless set).</summary>
public sealed record ProjectMapping(string Vault, string Project, string Directory, [property: System.Text.Json.Serialization.JsonIgnore] string? stage)
{
    public string Stage { get; init; } = stage ?? "dev";
}

/// <summary>The saved project folders.</summary>
public static class ProjectMappings
{
    private static readonly JsonSerializerOptions _json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>Reads the mappings at <paramref name="path"/>; false when the file is there but does not read.</summary>
    public static bool TryLoad(string path, out IReadOnlyList<ProjectMapping> mappings)
    {
        mappings = [];
        if (!File.Exists(path)) return true;
        try
        {
            mappings = JsonSerializer.Deserialize<List<ProjectMapping>>(File.ReadAllText(path), _json) ?? [];
            return mappings.All(mapping => mapping.Vault is not null && mapping.Project is not null && mapping.Directory is not null);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            return false;
        }
    }

    /// <summary>Writes <paramref name="mappings"/> to <paramref name="path"/>; false when it can't be written.</summary>
    public static bool Save(string path, IReadOnlyList<ProjectMapping> mappings)
    {
        try
        {
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
            AtomicFile.Write(path, JsonSerializer.SerializeToUtf8Bytes(mappings, _json), UnixFileMode.UserRead | UnixFileMode.UserWrite);
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    public static ProjectMapping? Find(IReadOnlyList<ProjectMapping> mappings, string vault, string project) =>
        mappings.FirstOrDefault(mapping => Same(mapping, vault, project));

    /// <summary>The mappings with <paramref name="mapping"/> in place of its vault and project's.</summary>
    public static IReadOnlyList<ProjectMapping> Put(IReadOnlyList<ProjectMapping> mappings, ProjectMapping mapping) =>
        [.. mappings.Where(held => !Same(held, mapping.Vault, mapping.Project)), mapping];

    public static IReadOnlyList<ProjectMapping> Remove(IReadOnlyList<ProjectMapping> mappings, string vault, string project) =>
        [.. mappings.Where(held => !Same(held, vault, project))];

    public static IReadOnlyList<ProjectMapping> Rename(IReadOnlyList<ProjectMapping> mappings, string vault, string project, string renamed) =>
        [.. mappings.Select(held => Same(held, vault, project) ? held with { Project = renamed } : held)];

    /// <summary>Whether <paramref name="directory"/> reads as a folder path a mapping can hold, before the disk is looked at.</summary>
    public static bool IsUsable(string directory, string? relativeTo, out string? problem)
    {
        problem = directory switch
        {
            null or "" => "Choose a folder first.",
            _ when directory.Any(char.IsControl) => "A folder path holds no line breaks or tabs.",
            _ when relativeTo is null && !Path.IsPathFullyQualified(directory) => "Give the folder's full path, such as " + Path.Combine(Path.GetTempPath(), "app") + ".",
            _ => null,
        };
        return problem is null;
    }

    private static bool Same(ProjectMapping mapping, string vault, string project) =>
        string.Equals(mapping.Vault, vault, StringComparison.Ordinal) && string.Equals(mapping.Project, project, StringComparison.Ordinal);
}
