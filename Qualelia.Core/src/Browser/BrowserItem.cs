/*
 * Carries one login to the browser. Addresses, Narrowing and DeniedHosts are optional and default
 * to empty lists and BrowserNarrowing.None, so callers set only what applies.
 */
namespace Qualelia.Core.Browser;

/// <summary>A login in the shape the browser asks for: a name for the list, what's stored there, and where it's addressed.</summary>
internal sealed record BrowserItem(EntryName Name, string Username, string Url, DateTimeOffset? Expires)
{
    public IReadOnlyList<KeyValuePair<string, string>> Addresses { get; init; } = [];
    public BrowserNarrowing Narrowing { get; init; } = BrowserNarrowing.None;
    public IReadOnlyList<string> DeniedHosts { get; init; } = [];
}
