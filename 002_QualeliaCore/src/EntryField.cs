/*
 * Names one custom field of an entry, with how it is kept (protected in memory) and whether the
 * program lets it be changed; the value itself is read separately.
 */
namespace Qualelia.Core;

/// <summary>One named custom field of an entry.</summary>
/// <param name="Name">The field's name.</param>
/// <param name="IsProtected">Whether the value is kept protected, shown masked.</param>
/// <param name="IsReadOnly">Whether the field is the program's own and cannot be edited.</param>
public sealed record EntryField(string Name, bool IsProtected, bool IsReadOnly = false);
