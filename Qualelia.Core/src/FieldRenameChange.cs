/*
 * Previews renaming one field of an entry by gathering what still names it: the placeholders the
 * vault reports and, for custom fields, the references used by projects and by the entry itself.
 */
using Qualelia.Core.Approval;

namespace Qualelia.Core;

/// <summary>A rename of a field, and what holds that field's name in the tree.</summary>
/// <remarks>A custom field is also named by the writes of every project the entry records itself as a member of, so those count as references alongside the entry's own.</remarks>
public sealed record FieldRenameChange(EntryName Entry, string Field, IReadOnlyList<string> References, IReadOnlyList<string> Placeholders)
{
    /// <summary>Whether nothing else names this field — neither a reference nor a placeholder.</summary>
    public bool BreaksNothing => References.Count == 0 && Placeholders.Count == 0;

    /// <summary><c>null</c> when there is no such field to rename.</summary>
    public static FieldRenameChange? Preview(Vault vault, EntryName entry, string field)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(field);
        // Null when the entry has no fields, none has exactly this name with case counted, or the
        // vault gives no list of the fields naming it.
        if (vault.Fields(entry) is not { } fields || !fields.Any(held => string.Equals(held.Name, field, StringComparison.Ordinal))
            || vault.FieldsNaming(entry, field) is not { } placeholders)
            return null;
        var references = new List<string>();
        if (CredentialFields.IsCustom(field))
        {
            // A missing tag list counts as empty; only membership tags yield references, one per
            // project and environment, with duplicates dropped.
            references.AddRange((vault.Tags(entry) ?? [])
                .Select(ProjectTag.Read)
                .Where(tag => tag.Kind is ProjectTagKind.Member)
                .Select(tag => KpReferences.For(tag.Project, tag.Environment, field))
                .Distinct(StringComparer.Ordinal));
            // The entry's own reference always follows the project ones.
            references.Add(KpReferences.For(entry, field));
        }
        return new FieldRenameChange(entry, field, references, placeholders);
    }
}
