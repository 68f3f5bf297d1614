using Qualelia.Core.Browser;

namespace Qualelia.Core;

/// <summary>
/// What somebody asks about: any mix of words to find, the host and kind they need, the item the answer has to relate to and the
/// project and environment they mean by those words. It is plain data; <see cref="AccessIndex.Find"/> decides what it matches.
/// </summary>
public sealed record AccessQuery
{
    /// <summary>Words to find, matched as a whole (case-insensitive) against the name, the group path, the username, the host and any term that describes the item.</summary>
    public string? Text { get; init; }

    /// <summary>The web host the credential authenticates, in any form a caller is likely to have written it.</summary>
    public string? Host { get; init; }

    /// <summary>What the item holds, when the caller knows, so that a note is never returned as the password to paste.</summary>
    public ItemKind? Kind { get; init; }

    /// <summary>
    /// The item the answer must relate to, named the way it is <b>pasted</b>: a copied name, address or identifier stays exactly as it is named, so Discord
    /// names the Discord bot, never the server it lives on. Naming while typing is the browser's job; see <c>BrowserAuthoring.WriteItem</c> and
    /// <c>AccessFind.SelfTest</c>, which state the rule so the MCP tool description can point at it.
    /// </summary>
    public string? RelatedTo { get; init; }

    /// <summary>The project the caller means; unknown projects are simply not found rather than guessed.</summary>
    public string? Project { get; init; }

    /// <inheritdoc/>
    public override string ToString() => Text ?? Host ?? (Kind is { } kind && Project is null ? $"items of kind {kind}" : "entries");

    /// <summary>True when there is nothing to find by, which callers reject outright rather than listing every item.</summary>
    public bool IsEmpty => (Text is null or "") && (Host is null or "") && Kind is null && (RelatedTo is null or "") && (Project is null or "");
}
