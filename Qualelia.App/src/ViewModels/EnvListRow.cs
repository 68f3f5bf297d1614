/*
 * A row of the projects list (ProjectRow before): a project's name with its entry count. It exposes the name as the row title,
 * prefixes it for an automation id, and formats the count with invariant culture.
 */
using System.Globalization;

namespace Qualelia.App.ViewModels;

/// <summary>One project: a path prefix shared by saved entries.</summary>
/// <param name="Name">The first path segment, exactly as entries write it.</param>
/// <param name="Count">Entries under it, across every label.</param>
internal sealed record EnvListRow(string Name, int Count)
{
  internal string Title => Name;

  internal string AutomationId => "Project:" + Name;

  public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"{Name}, {Count}");
}
