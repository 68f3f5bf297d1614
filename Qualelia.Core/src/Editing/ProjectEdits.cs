/*
 * Terminal edits on a project's environment profiles: setting or removing one variable, importing
 * a whole .env text, and tagging or untagging an item with an environment. Validation chains its
 * checks with && or ||, so the reason left in the out parameter comes from the first check that
 * failed. Only EnvSetKey can be incomplete, while its Value is still null.
 */
namespace Qualelia.Core.Editing;

/// <summary>Writes one environment variable: the plaintext, or a secret for the entry to mint.</summary>
public sealed record EnvSetKey(string Project, string Environment, string Key, string Entry, NewSecret? Value) : TerminalEdit
{
    /// <inheritdoc/>
    public override EditAction Action => EditAction.EnvSet;

    /// <inheritdoc/>
    public override bool IsComplete => Value is not null;

    /// <inheritdoc/>
    public override bool TryValidate(out string reason)
    {
        // An empty key is rejected before the profile and secret checks, so those never run for
        // it.
        if (Key.Length == 0)
        {
            reason = "the variable name cannot be empty";
            return false;
        }
        // TrySecret receives Value even when it is null, so an incomplete edit still goes through
        // that check.
        return TryProfile(Environment, out reason) && TrySecret(Value, out reason);
    }
}

/// <summary>Deletes one key from one environment's profile.</summary>
public sealed record EnvRemoveKey(string Project, string Environment, string Key, string Entry) : TerminalEdit
{
    /// <inheritdoc/>
    public override EditAction Action => EditAction.EnvRemove;

    /// <inheritdoc/>
    public override bool IsComplete => true;

    /// <inheritdoc/>
    public override bool TryValidate(out string reason) => TryProfile(Environment, out reason);
}

/// <summary>Imports a .env file into an environment's profile in one step.</summary>
/// <remarks>The text travels with the edit so the preview and the validation see exactly what is imported.</remarks>
public sealed record EnvPullFile(string Project, string Environment, string Entry, string Text) : TerminalEdit
{
    /// <inheritdoc/>
    public override EditAction Action => EditAction.EnvPull;

    /// <inheritdoc/>
    public override bool IsComplete => true;

    /// <inheritdoc/>
    public override bool TryValidate(out string reason)
    {
        // When the project is invalid, the profile check is skipped and the project's reason
        // stands.
        if (!EnvConvention.IsValidProject(Project, out reason) || !TryProfile(Environment, out reason))
        {
            return false;
        }
        // The parse runs on the text carried by the edit, and the parsed document is used here
        // only to count its problems.
        if (!DotEnv.TryParse(Text, out DotEnvDocument document))
        {
            // For example, three parse problems give "the file has 3 problem(s); nothing was
            // imported".
            reason = $"the file has {document.Problems.Count} problem(s); nothing was imported";
            return false;
        }
        return true;
    }
}

/// <summary>Tags or untags an item with one environment — the project's own record, never the vault's.</summary>
/// <remarks>Tagging is not a vault mutation, so it is not a vault action.</remarks>
public sealed record TagItem(string Project, string Environment, string Item, bool Tagging) : TerminalEdit
{
    /// <inheritdoc/>
    public override EditAction Action => Tagging ? EditAction.EnvTag : EditAction.EnvUntag;

    /// <inheritdoc/>
    public override bool IsComplete => true;

    /// <inheritdoc/>
    public override bool TryValidate(out string reason) => ProjectTag.TryFor(Project, Environment, out _, out reason);
}
