/*
 * What ProjectCatalog lists: each project with its environments (stages) in order, each stage with
 * its member items, and the tags that start like a project tag but do not read.
 */
namespace Qualelia.Core;

/// <summary>One project and its environments, in the catalog's order.</summary>
public sealed record ProjectListing(string Name, IReadOnlyList<ProjectEnvironment> Environments);

/// <summary>One environment (stage) of a project, whether it is protected, and the items in it.</summary>
public sealed record ProjectEnvironment(string Name, bool IsProtected, IReadOnlyList<EntryName> Members);

/// <summary>An item carrying a project tag that does not read, why, and whether it names a protected stage.</summary>
public sealed record ProjectTagProblem(EntryName Entry, string Tag, string Problem, bool Protects);
