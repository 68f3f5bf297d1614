/*
 * A listed entry holds its name, field names and tags, plus a sorted, distinct list of project
 * names read from those tags. Within trims the fields to what a reach permits. Equality compares
 * every list in order, while the hash uses the name alone.
 */
namespace Qualelia.Core;

public sealed record ListedEntry
{
	public EntryName Name { get; init; }
	public IReadOnlyList<string> Fields { get; init; }
	public IReadOnlyList<string> Tags
	{
		get;
		init
		{
			// Setting Tags, including through a with expression, recomputes Projects so the two
			// never disagree.
			field = value;
			Projects = ProjectsOf(value);
		}
	}
	internal IReadOnlyList<string> Projects { get; private init; }

	public ListedEntry(EntryName Name, IReadOnlyList<string> Fields, IReadOnlyList<string> Tags)
	{
		this.Name = Name;
		this.Fields = Fields;
		this.Tags = Tags;
		Projects = ProjectsOf(Tags);
	}

	public void Deconstruct(out EntryName Name, out IReadOnlyList<string> Fields, out IReadOnlyList<string> Tags)
	{
		Name = this.Name;
		Fields = this.Fields;
		Tags = this.Tags;
	}

	/// <summary>The same entry with only the fields <paramref name="reach"/> permits left in it.</summary>
	public ListedEntry Within(ExposureReach reach) => this with
	{
		Fields =
		[
			.. Fields.Where(field => EntryExposure.Permits(reach, field)),
		],
	};

	/// <summary>
	/// Comparison is ordinal and order-sensitive, so the same tags in another order are unequal;
	/// equal entries always share a name, which keeps the name-only hash consistent.
	/// </summary>
	public bool Equals(ListedEntry? other) => other is not null
		&& Name == other.Name
		&& Fields.SequenceEqual(other.Fields, StringComparer.Ordinal)
		&& Tags.SequenceEqual(other.Tags, StringComparer.Ordinal);

	public override int GetHashCode() => Name.GetHashCode();

	/// <summary>
	/// Tags for which ProjectTag.Read gives a null Project are dropped, and a project named by
	/// several tags appears once.
	/// </summary>
	static IReadOnlyList<string> ProjectsOf(IReadOnlyList<string> tags) =>
	[
		.. tags.Select(ProjectTag.Read).Select(tag => tag.Project).OfType<string>().Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal),
	];
}
