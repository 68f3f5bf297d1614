/*
 * Describes one item's edit as data: optional replacements for the five core fields, a list of
 * custom-field mappings, and tag lists to add and remove. It also carries the result record a save
 * reports back. The records hold no behaviour beyond their overridden ToString methods; applying
 * the edit, and deciding what each null leaves in place, belongs to the code that consumes them.
 */
using System.Collections.Generic;

namespace Qualelia.Core;

/// <summary>
/// An edit to one item's fields: replacements for the core set where given and changes to its custom fields
/// where listed. A <c>null</c> core value leaves that field as it is. Nothing here names the item: the save
/// goes to the one the screen was opened on, and the result carries its new name.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Fields"/> lists the custom-field mappings: a <see cref="FieldEdit"/> keeps or renames an existing
/// field (<see cref="FieldEdit.From"/> to <see cref="FieldEdit.To"/>), a <c>null From</c> asks for a new field
/// and a <c>null To</c> removes it; <see cref="FieldEdit.Value"/> and <see cref="FieldEdit.Protect"/>, while
/// null, leave what the entry wrote.
/// </para>
/// <para>
/// Every tag in <see cref="AddedTags"/> is added to the item and every tag in <see cref="RemovedTags"/> is
/// dropped; an edit that names neither leaves the item's tags as they are.
/// </para>
/// </remarks>
public sealed record ItemEdit
{
    /// <summary>The new title, or <c>null</c> to leave it.</summary>
    public string? Title { get; init; }

    /// <summary>The new username, or <c>null</c> to leave it.</summary>
    public string? Username { get; init; }

    /// <summary>The new password, or <c>null</c> to leave it.</summary>
    public string? Password { get; init; }

    /// <summary>The new URL, or <c>null</c> to leave it.</summary>
    public string? Url { get; init; }

    /// <summary>The new Notes, or <c>null</c> to leave them.</summary>
    public string? Notes { get; init; }

    /// <summary>The custom-field mappings — renames, changed values, new fields and removals (see the type doc).</summary>
    public IReadOnlyList<FieldEdit> Fields { get; init; } = [];

    /// <summary>The tags to add .</summary>
    public IReadOnlyList<string> AddedTags { get; init; } = [];

    /// <summary>The tags to remove .</summary>
    public IReadOnlyList<string> RemovedTags { get; init; } = [];

    /// <summary>
    /// A fixed string replaces the record's generated ToString, which would print every property,
    /// so formatting or logging an edit never writes out its Password, Notes or any other field
    /// value.
    /// </summary>
    public override string ToString() => "an item edit";
}

/// <summary>One custom field's mapping in an <see cref="ItemEdit"/>.</summary>
/// <param name="From">The field's current name, or <c>null</c> for a new field.</param>
/// <param name="To">The name it keeps or takes, or <c>null</c> to remove it.</param>
/// <param name="Value">The field's new value, or <c>null</c> to leave it as the entry wrote it (<see cref="ItemEdit"/>).</param>
/// <param name="Protect">
/// The field's new protection, or <c>null</c> to leave it as the entry wrote it.
/// </param>
public sealed record FieldEdit(string? From, string? To, string? Value = null, bool? Protect = null)
{
    /// <summary>
    /// Shows only how the names map, never Value: FieldEdit("Pin", null) prints "Pin → (removed)"
    /// and FieldEdit(null, "Pin", "1234") prints "(new) → Pin".
    /// </summary>
    public override string ToString() => (From ?? "(new)") + " → " + (To ?? "(removed)");
}

/// <summary>How an edit went.</summary>
/// <param name="Outcome">The edit's outcome.</param>
/// <param name="Name">The item's new name after a save — where the screen advanced to — <c>null</c> otherwise.</param>
/// <param name="TitleRefusal">
/// The title policy's verdict behind a <see cref="ItemEditOutcome.TitleRefused"/> — rejected or unavailable —
/// <c>null</c> otherwise.
/// </param>
public sealed record ItemEditResult(ItemEditOutcome Outcome, EntryName? Name = null, OrganizeOutcome? TitleRefusal = null);
