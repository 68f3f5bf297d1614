/*
 * An agent's or browser's proposal to save a value: either into an item's field, or as a key of a
 * project's environment. It carries who asks and why, never the value itself.
 */
namespace Qualelia.Core;

/// <summary>A proposal to save one value, and who proposes it.</summary>
public sealed record SaveRequest
{
    public string Vault { get; init; } = string.Empty;
    public string Session { get; init; } = string.Empty;
    public string Item { get; init; } = string.Empty;
    public string Field { get; init; } = string.Empty;
    public string Project { get; init; } = string.Empty;
    public string Environment { get; init; } = string.Empty;
    public string Key { get; init; } = string.Empty;
    public string Reason { get; init; } = string.Empty;
    public IReadOnlyList<string> Exposure { get; init; } = [];
    public string ClientName { get; init; } = string.Empty;
    public string ClientVersion { get; init; } = string.Empty;
    public string ClientLabel { get; init; } = string.Empty;

    /// <summary>Whether the value goes to a project's environment rather than an item's field.</summary>
    public bool ForProject => Project.Length > 0 || Environment.Length > 0 || Key.Length > 0;

    /// <summary>The name the value is saved under: the key or the field.</summary>
    public string Named => ForProject ? Key : Field;

    /// <summary>Where the value goes: project/environment, or the item's path.</summary>
    public string Where => ForProject ? Project + "/" + Environment : Item;
}
