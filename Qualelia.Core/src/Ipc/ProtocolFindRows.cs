/*
 * Flattens find results for the wire. FoundRow reads the group, title and field names through the
 * entry's Listing and maps each of the entry's links to a LinkRow. FoundProjectRow reports a
 * project's environments and item count. Every property reads the wrapped record on access, and
 * the sequences from Of and Links are lazy projections rather than stored lists.
 */
namespace Qualelia.Core.Ipc;

/// <summary>One project, with its environments and item count; carries nothing secret.</summary>
internal sealed class FoundProjectRow
{
    private readonly AccessProject project;

    public FoundProjectRow(AccessProject project)
    {
        this.project = project;
    }

    public string Name => project.Name;
    public IReadOnlyList<string> Environments => project.Environments;
    public int Items => project.Items;
}

/// <summary>One entry Find offered, flattened for the wire; carries no payload.</summary>
internal sealed class FoundRow
{
    private readonly FoundAccess found;

    public FoundRow(FoundAccess found)
    {
        this.found = found;
    }

    public string Group => found.Entry.Listing.Name.GroupPath;
    public string Title => found.Entry.Listing.Name.Title;
    /// <summary>
    /// The (int) cast sends the entry kind as a number, so the enum's values fix its meaning on the
    /// wire.
    /// </summary>
    public int Kind => (int)found.Entry.Kind;
    /// <summary>
    /// Null when the entry has no Origin; otherwise the origin's ToString text.
    /// </summary>
    public string? Origin => found.Entry.Origin?.ToString();
    public string? Username => found.Entry.Username;
    public IReadOnlyList<string> Fields => found.Entry.Listing.Fields;
    public IReadOnlyList<string> Tags => found.Entry.Listing.Tags;
    public IEnumerable<LinkRow> Links => found.Links.Select(link => new LinkRow(link));

    public static IEnumerable<FoundRow> Of(IEnumerable<FoundAccess> found) => found.Select(item => new FoundRow(item));
}

/// <summary>One relation between a found entry and another entry.</summary>
internal sealed class LinkRow
{
    private readonly AccessLink link;

    public LinkRow(AccessLink link)
    {
        this.link = link;
    }

    public string Group => link.Name.GroupPath;
    public string Title => link.Name.Title;
    public string Site => link.Site;
    public IReadOnlyList<string> Projects => link.Projects;
    public bool SameAccount => link.SameAccount;
    public bool References => link.References;
    public bool ReferencedBy => link.ReferencedBy;
}
