/*
 * Vault-side terminal edits that remove an item, remove a field or rotate a generated password;
 * each is always complete and reports through TryValidate whether its inputs may be applied, with
 * an empty reason on success. Rotation checks the entry name before the recipe and short-circuits,
 * so the reason comes from the first check that fails.
 */
namespace Qualelia.Core.Editing;

/// <summary>Removes an item.</summary>
public sealed record RemoveItem(string Item) : TerminalEdit
{
    /// <inheritdoc/>
    public override EditAction Action => EditAction.Remove;

    /// <inheritdoc/>
    public override bool IsComplete => true;

    /// <inheritdoc/>
    public override bool TryValidate(out string reason)
    {
        // The reason doubles as the verdict: an empty name gets a message, and any other name,
        // even whitespace, gets an empty string, which the return then reads as success.
        reason = Item.Length == 0 ? "the item name cannot be empty" : string.Empty;
        return reason.Length == 0;
    }
}

/// <summary>Rotates one entry from the recipe it was created from, or an edited recipe.</summary>
public sealed record RotatePassword(EntryName Name, SecretRecipe Recipe) : TerminalEdit
{
    /// <inheritdoc/>
    public override EditAction Action => EditAction.Rotate;

    /// <inheritdoc/>
    public override bool IsComplete => true;

    /// <inheritdoc/>
    public override bool TryValidate(out string reason) =>
        TryName(Name, out reason) && Recipe.TryValidate(out reason);
}

/// <summary>Removes a field from an item.</summary>
public sealed record RemoveField(string Item, string Field) : TerminalEdit
{
    /// <inheritdoc/>
    public override EditAction Action => EditAction.RemoveField;

    /// <inheritdoc/>
    public override bool IsComplete => true;

    /// <inheritdoc/>
    public override bool TryValidate(out string reason) => FieldNameRules.IsWritable(Field, out reason);
}
