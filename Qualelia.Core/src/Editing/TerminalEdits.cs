/*
 * Entry points for terminal edits: Generate fixes any vault-generated secret into the edit, Check
 * builds a preview or refusal for each edit kind against the current vault, and Apply repeats that
 * check and writes only when the result still matches what the person saw. The caller runs
 * Generate once and passes the same resulting edit to both Check and Apply, so the preview and the
 * write carry one value. Each edit kind goes to a paired check and apply method in the other parts
 * of this class.
 */
using System.Linq;
using Qualelia.Core.Approval;

namespace Qualelia.Core.Editing;

/// <summary>The edits the terminal asks for, planned and applied.</summary>
///
/// <remarks>
/// One place decides each one: generating a secret the request left to the vault, saying what it
/// would change, and changing it through the <see cref="Vault"/>'s own operations.
/// Holds no <see cref="Vault"/> state: the caller asks before writing what was shown.
/// </remarks>
public static partial class TerminalEdits
{
    /// <summary>How much of a proposed value a sentence shows.</summary>
    private const int _proseLength = 1024;

    /// <summary>
    /// The write as it will go in, with every secret the request left to the vault generated: by the
    /// caller that checks it, so the preview shown and the value written are the same one.
    /// </summary>
    public static TerminalEdit Generate(TerminalEdit edit)
    {
        ArgumentNullException.ThrowIfNull(edit);
        // Only the three kinds whose secret may be left to the vault are rebuilt. A null password
        // or value, and every other kind, come back as the same instance.
        return edit switch
        {
            AddItem { Password: { } password } add => add with { Password = password.Generate() },
            SetPassword { Password: { } password } set => set with { Password = password.Generate() },
            EnvSetKey { Value: { } value } set => set with { Value = value.Generate() },
            _ => edit,
        };
    }

    /// <summary>What the edit means, decided on the vault as it is now.</summary>
    public static EditCheck Check(Vault vault, TerminalEdit edit, EditScene scene)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(edit);
        ArgumentNullException.ThrowIfNull(scene);

        // Each kind goes to its own check. An edit type not listed here throws rather than being
        // refused.
        return edit switch
        {
            AddItem add => CheckAdd(vault, add),
            SetPassword set => CheckSet(vault, set),
            SetFields set => CheckFields(vault, set),
            RemoveItem remove => CheckRemove(vault, remove),
            RotatePassword rotate => CheckRotate(vault, rotate),
            RemoveField remove => CheckRemoveField(vault, remove),
            EnvSetKey set => CheckEnvSet(vault, set),
            EnvRemoveKey remove => CheckEnvRemove(vault, remove),
            EnvPullFile pull => CheckPull(vault, pull),
            TagItem change => CheckTag(vault, change, scene),
            _ => throw new ArgumentException($"{edit} is not an edit qualelia makes", nameof(edit)),
        };
    }

    /// <summary>
    /// The edit done, when the shown preview still describes it: nothing is written otherwise, and
    /// the answer says so. The check is taken again here rather than trusted from before the prompt,
    /// so a vault that changed while the answer was asked is refused too.
    /// </summary>
    public static EditResult Apply(Vault vault, TerminalEdit edit, EditScene scene, EditPreview? shown)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(edit);
        // An edit still missing a value cannot be written, so it throws instead of producing a
        // refusal.
        if (!edit.IsComplete)
        {
            throw new ArgumentException($"{edit} is missing a value", nameof(edit));
        }

        var check = Check(vault, edit, scene);
        if (check.Refusal is { } refusal)
        {
            return new EditResult { Refusal = refusal };
        }
        // There is nothing to write. With no preview shown this counts as done. If a preview was
        // shown, it described a change that no longer exists, so the answer is the stale conflict.
        if (check.Unchanged is { } done)
        {
            return shown is null ? Done(done) : Refuse(EditRefusalKind.Conflict, StaleReason);
        }

        // A check with neither a refusal nor an unchanged result carries a preview from Ready, so
        // the null-forgiving access holds.
        var preview = check.Preview!;
        // A null shown skips the comparison and writes what the fresh check decided. Otherwise the
        // preview rebuilt now must still be the one the person approved.
        if (shown is not null && !shown.Shows(preview))
        {
            return Refuse(EditRefusalKind.Conflict, StaleReason);
        }

        // The apply methods take the fresh preview, not the shown one, so decisions such as
        // creating an item come from the vault as it is now.
        return edit switch
        {
            AddItem add => ApplyAdd(vault, add, preview),
            SetPassword set => ApplySet(vault, set, preview),
            SetFields set => ApplyFields(vault, set),
            RemoveItem remove => ApplyRemove(vault, remove),
            RotatePassword rotate => ApplyRotate(vault, rotate),
            RemoveField remove => ApplyRemoveField(vault, remove),
            EnvSetKey set => ApplyEnvSet(vault, set, preview),
            EnvRemoveKey remove => ApplyEnvRemove(vault, remove, preview),
            EnvPullFile pull => ApplyPull(vault, pull, preview),
            TagItem change => ApplyTag(vault, change, preview),
            _ => throw new ArgumentException($"{edit} is not an edit qualelia makes", nameof(edit)),
        };
    }
}
