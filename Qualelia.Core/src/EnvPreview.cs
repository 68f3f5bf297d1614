/*
 * What a person is shown of an environment before it is released: the project and profile, the
 * keys, and for each key the item its value comes from.
 */
namespace Qualelia.Core;

/// <summary>One key of a previewed environment and the item that fills it.</summary>
public sealed record EnvPreviewSource(string Key, EntryName Entry);

/// <summary>An environment as it would be released, without its values.</summary>
public sealed record EnvPreview(string Project, string Profile, IReadOnlyList<string> Keys, IReadOnlyList<EnvPreviewSource> Sources);
