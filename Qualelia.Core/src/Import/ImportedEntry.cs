
namespace Qualelia.Core.Import;

/// <summary>
/// One entry decoded from a neighbour manager, normalised onto Qualelia's field model. It is the
/// shared currency of every import source: a source reader produces these and the pipeline stores
/// them, so nothing downstream of a reader knows whether the file came from Qualelia or KeePass. The
/// payload mirrors Qualelia's own export entry and reuses its attachment and history records.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Name"/>, <see cref="Username"/>, <see cref="Password"/> and <see cref="Notes"/> are
/// the named slots a manager tracks in its own terms; <see cref="Url"/> is carried separately.
/// <see cref="Fields"/> carries every free-form property.
/// </para>
/// <para>
/// <see cref="Tags"/> is already split across whatever separator that manager used.
/// <see cref="Created"/> and <see cref="Modified"/> are optional because a manager need not record
/// them.
/// </para>
/// </remarks>
internal sealed record ImportedEntry(
    EntryName Name,
    string Username,
    string Password,
    string Url,
    string Notes,
    IReadOnlyList<FieldWrite> Fields,
    IReadOnlyList<string> Tags,
    IReadOnlyList<ExportAttachment> Attachments,
    IReadOnlyList<ExportVersion> History,
    DateTimeOffset? Created,
    DateTimeOffset? Modified)
{
    /// <summary>Prints only the entry's name, so secrets never reach a log or debugger view.</summary>
    public override string ToString() => Name.ToString();
}
