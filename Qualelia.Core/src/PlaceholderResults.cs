/*
 * The values KeePassPlaceholders works with and hands back: the fields a fill reads from, what a
 * fill came to (the filled text and the field values it drew on, or why it was refused), and
 * what a planted value names (the placeholders it holds, or the first one refused).
 */
namespace Qualelia.Core;

/// <summary>An entry's fields by name, each with its value or none where it is not released.</summary>
public sealed class PlaceholderFields(IReadOnlyDictionary<string, string?> values)
{
    /// <summary>Fields known only by name, each counted readable.</summary>
    public static PlaceholderFields Named(IEnumerable<string> names) =>
        new(names.Distinct(StringComparer.Ordinal).ToDictionary(name => name, _ => (string?)string.Empty, StringComparer.Ordinal));

    /// <summary>Whether the entry has the field at all.</summary>
    public bool Has(string field) => values.ContainsKey(field);

    /// <summary>The field's value, or <c>null</c> when it is missing or not released.</summary>
    public string? Value(string field) => values.TryGetValue(field, out var value) ? value : null;
}

/// <summary>A placeholder that could not be filled in, and why: "holds {Placeholder}, which {Ending}".</summary>
public sealed record PlaceholderRefusal(string Placeholder, string Ending);

/// <summary>The placeholders a planted value names, or the first one refused.</summary>
public sealed record PlantedPlaceholders(IReadOnlyList<string> Fills, PlaceholderRefusal? Refused);

/// <summary>A filled-in value, or the reason it could not be filled in.</summary>
public sealed class PlaceholderFill
{
    private PlaceholderFill(string? value, IReadOnlyList<string> parts, string? refusal)
    {
        Value = value;
        Parts = parts;
        Refusal = refusal;
    }

    /// <summary>The filled text, <c>null</c> when refused.</summary>
    public string? Value { get; }

    /// <summary>The distinct non-empty field values filled in along the way, innermost first.</summary>
    public IReadOnlyList<string> Parts { get; }

    /// <summary>Why the value could not be filled in, as "holds …, which …"; <c>null</c> when filled.</summary>
    public string? Refusal { get; }

    public static PlaceholderFill Filled(string value, IReadOnlyList<string> parts) => new(value, parts, null);

    public static PlaceholderFill Refused(PlaceholderRefusal? refusal) =>
        new(null, [], refusal is null ? "could not be filled in" : $"holds {refusal.Placeholder}, which {refusal.Ending}");
}
