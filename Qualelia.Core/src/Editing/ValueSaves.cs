/*
 * Turns a request to save a secret, either into a project environment key or into a field of a
 * named vault item, into a list of terminal edits, and builds that list the same way for checking
 * and for applying. Check runs the edits with a fixed value to validate the request, then reports
 * whether saving would create the holder or replace something. Apply calls Check again against the
 * vault as it is now and refuses if the answer differs from the one the person confirmed. Only
 * after that does it run the edits with the real value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualelia.Core.Agents;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Editing;

/// <summary>
/// Shapes a save-value request into tagged terminal edits. This is the one place that knows which
/// edits "save this value" stands for, so pre-confirmation and application cannot drift: both run
/// the same request through the same mapping.
/// </summary>
public static class ValueSaves
{
    /// <summary>
    /// Passed as the value whenever Check builds edits, because Check is never given the secret.
    /// There, only the request's names, key and field are really being tested.
    /// </summary>
    private const string _standIn = "qualelia-value-to-save";

    /// <summary>
    /// Says what saving would do, so the client can ask precisely: whether the value creates its
    /// holder, replaces a named environment value, or replaces a field of a saved item.
    /// </summary>
    public static SaveCheck Check(Vault vault, SaveRequest request, EditScene scene)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(request);

        // Validate the key and field themselves, not only the stand-in for the value.
        foreach (TerminalEdit edit in Edits(request, _standIn, creates: false).Concat(Edits(request, _standIn, creates: true)))
        {
            // Both the plain list and the creating list are validated, so whichever one Apply
            // picks later has already passed.
            if (!edit.TryValidate(out string? refused))
            {
                return new SaveCheck { Refusal = new EditRefusal(EditRefusalKind.Invalid, refused) };
            }
        }

        if (request.ForProject)
        {
            // A project save is always a single EnvSetKey, so the first edit is the whole save.
            // TerminalEdits.Check previews it without writing.
            EditCheck check = TerminalEdits.Check(vault, Edits(request, _standIn, creates: false)[0], scene);
            if (check.Refusal is { } refusal)
            {
                return new SaveCheck { Refusal = refusal };
            }

            // With a plan, the save creates the project's home when plan.CreatesHome is set, and
            // it replaces when the first key's change is anything but New. Without a plan, the
            // holder comes from check.Unchanged and the save counts as a replacement. If there is
            // no Unchanged entry, Holder is null and Matches can never succeed.
            return check.Preview?.Plan is { } plan && check.Preview.Entry is { } home
                ? new SaveCheck
                {
                    Holder = home,
                    Creates = plan.CreatesHome,
                    Replaces = plan.Keys[0].Change is not EnvWriteChange.New,
                    HolderTags = plan.CreatesHome ? new[] { plan.Tag } : vault.Tags(home) ?? Array.Empty<string>(),
                }
                : new SaveCheck
                {
                    Holder = check.Unchanged?.Entry,
                    Replaces = true,
                    HolderTags = check.Unchanged?.Entry is { } same ? vault.Tags(same) ?? Array.Empty<string>() : Array.Empty<string>(),
                };
        }

        // An item that cannot be found is reported as created, with no tags, whichever field is
        // named.
        EntryName holder = EntryName.Parse(request.Item);
        if (vault.Find(holder) is null)
        {
            return new SaveCheck { Holder = holder, Creates = true };
        }

        // On an existing item the password field always counts as present. Any other field counts
        // only if an existing field has exactly that name, compared ordinally and so
        // case-sensitively.
        bool replaces = string.Equals(request.Field, "password", StringComparison.Ordinal)
            || vault.Fields(holder)?.Any(field => string.Equals(field.Name, request.Field, StringComparison.Ordinal)) == true;
        return new SaveCheck
        {
            Holder = holder,
            Replaces = replaces,
            HolderTags = vault.Tags(holder) ?? Array.Empty<string>(),
        };
    }

    /// <summary>
    /// Applies a save only if what is there still matches what <paramref name="shown" /> asked about.
    /// A conflict confirmed against one vault must not then save into a different one, so the check
    /// is repeated at the point of writing and compared on the holder and on what saving would do
    /// (see <see cref="SaveCheck.Matches" />).
    /// </summary>
    public static EditResult Apply(Vault vault, SaveRequest request, SaveCheck shown, string value, EditScene scene)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(shown);
        // A null or empty value is refused before the vault is read again.
        ArgumentException.ThrowIfNullOrEmpty(value);

        // Checked afresh against the vault as it is at writing time, not reused from the
        // confirmation.
        SaveCheck now = Check(vault, request, scene);
        if (now.Refusal is { } refusal)
        {
            return new EditResult { Refusal = refusal };
        }

        // For example, if the person confirmed creating item X but X was added in the meantime,
        // now.Creates is false while shown.Creates is true, so nothing is written.
        if (!now.Matches(shown))
        {
            return new EditResult
            {
                Refusal = new EditRefusal(EditRefusalKind.Conflict, "the vault changed while you were asked; nothing was saved"),
            };
        }

        EditResult result = new() { Refusal = new EditRefusal(EditRefusalKind.Invalid, "nothing to save") };
        // Edits run in order, with AddItem before SetFields when creating. The first refusal is
        // returned and the remaining edits are not run.
        foreach (TerminalEdit edit in Edits(request, value, now.Creates))
        {
            result = TerminalEdits.Apply(vault, edit, scene, null);
            if (result.Refusal is not null)
            {
                return result;
            }
        }

        // Only a holder that this save created is marked, and only when AgentNames recognises the
        // client's label.
        if (now.Creates && now.Holder is { } created && AgentNames.IsNamed(request.ClientLabel))
        {
            vault.MarkAgentCreated(created, request.ClientLabel);
        }

        return result;
    }

    /// <summary>
    /// A named item that does not exist yet is added under its own name before its field is written.
    /// </summary>
    private static List<TerminalEdit> Edits(SaveRequest request, string value, bool creates)
    {
        if (request.ForProject)
        {
            // The creates flag is ignored here: one EnvSetKey is built either way, and Check
            // learns from the preview's plan whether the home would be created.
            return new List<TerminalEdit> { new EnvSetKey(request.Project, request.Environment, request.Key, null, NewSecret.Of(value)) };
        }

        EntryName holder = EntryName.Parse(request.Item);
        // The password is written with SetPassword as a secret rather than as an ordinary field
        // write.
        if (string.Equals(request.Field, "password", StringComparison.Ordinal))
        {
            return new List<TerminalEdit> { new SetPassword(holder, NewSecret.Of(value)) };
        }

        SetFields write = new(holder, new[] { new FieldWrite(request.Field, value) });
        // When creating, an empty item with the holder's name is added first, so the field write
        // has an item to land in.
        return creates
            ? new List<TerminalEdit> { new AddItem(holder, string.Empty, string.Empty, string.Empty, NewSecret.Of(string.Empty)), write }
            : new List<TerminalEdit> { write };
    }
}
