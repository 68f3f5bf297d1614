/*
 * Keeps the dismissed recommendations in recommendations.json under the qualelia home, so a
 * dismissal stays after the vault is opened again: a JSON array of Dismissal records, written
 * atomically with owner-only access.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Qualelia.Infrastructure;

namespace Qualelia.Core.Recommendations;

/// <summary>The dismissals file: read, and written whole.</summary>
public static class RecommendationDismissals
{
    private static readonly JsonSerializerOptions _json = new() { WriteIndented = true };

    /// <summary>The file's dismissals; an absent file holds none. False when the file cannot be read as dismissals.</summary>
    public static bool TryLoad(string path, [NotNullWhen(true)] out IReadOnlyList<Dismissal>? dismissals)
    {
        dismissals = null;
        try
        {
            dismissals = File.Exists(path)
                ? JsonSerializer.Deserialize<List<Dismissal>>(File.ReadAllBytes(path), _json) ?? []
                : [];
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return false;
        }
    }

    /// <summary>Writes <paramref name="dismissals"/> as the whole file.</summary>
    public static void Save(string path, IEnumerable<Dismissal> dismissals)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        AtomicFile.Write(path, JsonSerializer.SerializeToUtf8Bytes(dismissals.ToList(), _json),
            UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }
}
