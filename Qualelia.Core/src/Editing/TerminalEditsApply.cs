/*
 * Writes each edit kind once its fresh check has passed and matched the shown preview, and turns
 * the vault or store outcome into a Done result or a refusal. Plans and decisions made by the
 * check travel in through the preview, so these methods carry them out rather than deciding again.
 */
namespace Qualelia.Core.Editing;

public static partial class TerminalEdits
{
    /// <summary>Creates the new item with what the request carried.</summary>
    private static EditResult ApplyAdd(Vault vault, AddItem add, EditPreview preview)
    {
        // The item is written at the name's group and title, with the exact password text whose
        // description was previewed.
        vault.CreateEntryAtPath(new VaultEntry
        {
            Title = add.Name.Title,
            Username = add.Username,
            Password = add.Password!.Text!,
            Url = add.Url,
            Notes = add.Notes,
            GroupPath = add.Name.GroupPath,
        });
        // SharesPath passes on the check's finding that another item already answers to this path.
        return Done(new EditDone(EditAction.Add, EditOutcome.Created, TerminalEdit.PathOf(add.Name))
        {
            SharesPath = preview.SharesPath,
        });
    }

    /// <summary>
    /// Writes the item's password, creating the item where the preview said it would.
    /// </summary>
    private static EditResult ApplySet(Vault vault, SetPassword set, EditPreview preview)
    {
        var typed = set.Password!.Text!;
        // Creation follows the freshly checked preview: the item was absent when Apply re-ran the
        // check just before this.
        if (preview.Creates)
        {
            vault.CreateEntryAtPath(new VaultEntry
            {
                GroupPath = set.Name.GroupPath,
                Title = set.Name.Title,
                Password = typed,
            });
        }
        else
        {
            // The entry is read again and copied with only the password replaced, keeping its
            // other values.
            vault.UpdateEntry(vault.Find(set.Name)! with { Password = typed });
        }
        return Done(new EditDone(
            EditAction.Set,
            preview.Creates ? EditOutcome.Created : EditOutcome.Updated,
            TerminalEdit.PathOf(set.Name)));
    }

    /// <summary>Writes the fields the request named.</summary>
    private static EditResult ApplyFields(Vault vault, SetFields set)
    {
        // SetFields receives every field in one call, and the result names them in request order.
        vault.SetFields(set.Name, set.Fields);
        return Done(new EditDone(EditAction.SetFields, EditOutcome.FieldsSet, TerminalEdit.PathOf(set.Name))
        {
            Names = [.. set.Fields.Select(field => field.Name)],
        });
    }

    /// <summary>A delete the request named, onto the Trash where this vault has one.</summary>
    private static EditResult ApplyRemove(Vault vault, RemoveItem remove)
    {
        // The vault's outcome is followed over the earlier check. If nothing matched now, the
        // result is a refusal saying the vault is unchanged. Any outcome other than recycled is
        // reported as a permanent delete.
        var change = vault.RemoveEntry(remove.Item);
        return change switch
        {
            DeletionOutcome.NothingMatched => Refuse(
                EditRefusalKind.NotFound,
                "'" + remove.Item + "' was not removed; the vault is unchanged"),
            DeletionOutcome.Recycled => Done(new EditDone(
                EditAction.Remove,
                EditOutcome.Recycled,
                remove.Item)),
            _ => Done(new EditDone(EditAction.Remove, EditOutcome.Deleted, remove.Item)),
        };
    }

    /// <summary>The rotation's own result, said in prose rather than a status word.</summary>
    private static EditResult ApplyRotate(Vault vault, RotatePassword rotate)
    {
        var path = TerminalEdit.PathOf(rotate.Name);
        // Rotation does its own lookup and reserved-group test, so those outcomes are mapped to
        // refusals here. Every other outcome is reported as rotated.
        return EntryRotation.Rotate(vault, rotate.Name, rotate.Recipe) switch
        {
            RotateOutcome.NotFound => Refuse(EditRefusalKind.NotFound, "no item named " + Shown(path)),
            RotateOutcome.Reserved => Refuse(
                EditRefusalKind.Invalid,
                Shown(path) + " is qualelia's own group; it cannot be written here"),
            _ => Done(new EditDone(EditAction.Rotate, EditOutcome.Rotated, path)),
        };
    }

    /// <summary>Removes the field that was named.</summary>
    private static EditResult ApplyRemoveField(Vault vault, RemoveField remove)
    {
        // The check just found this item by the same name, so the lookup is expected to succeed.
        var entry = vault.Find(remove.Item)!;
        // The removal is addressed by the found entry's own name, and a false return becomes a
        // not-found refusal.
        return vault.RemoveField(EntryName.Of(entry), remove.Field)
            ? Done(new EditDone(EditAction.RemoveField, EditOutcome.FieldRemoved, entry.Path)
            {
                Names = [remove.Field],
            })
            : Refuse(
                EditRefusalKind.NotFound,
                $"'{Shown(entry.Path)}' has no field '{remove.Field}'");
    }

    /// <summary>The variable's write, the plan the preview decided.</summary>
    private static EditResult ApplyEnvSet(Vault vault, EnvSetKey set, EditPreview preview)
    {
        var plan = preview.Plan!;
        // The store applies the plan the check built, not a new one. A failure message is
        // sanitized before it becomes the reason.
        return new EnvStore(vault).TryApply(plan, out var message)
            ? Done(new EditDone(
                EditAction.EnvSet,
                EditOutcome.KeySet,
                TerminalEdit.PathOf(preview.Entry!))
            {
                Names = [set.Key],
                Keys = plan.Keys,
                Entry = preview.Entry,
                CreatesHome = plan.CreatesHome,
            })
            : Refuse(EditRefusalKind.Invalid, Prose(message));
    }

    /// <summary>
    /// The removal, said in prose: refused when the name matches nothing, or when the store
    /// refuses it or finds it on more than one item.
    /// </summary>
    private static EditResult ApplyEnvRemove(
        Vault vault,
        EnvRemoveKey remove,
        EditPreview preview)
    {
        // The entry the check matched is passed so the store removes the key from that one item.
        var removal = new EnvStore(vault).Remove(
            remove.Project,
            remove.Environment,
            remove.Key,
            preview.Entry);
        // Refused and ambiguous outcomes both become conflicts carrying the store's sanitized
        // reason. Not found becomes a refusal saying the vault is unchanged.
        return removal.Outcome switch
        {
            EnvRemoveOutcome.NothingMatched => Refuse(
                EditRefusalKind.NotFound,
                "'" + remove.Key + "' was not removed; the vault is unchanged"),
            EnvRemoveOutcome.Refused or EnvRemoveOutcome.Ambiguous => Refuse(
                EditRefusalKind.Conflict,
                Prose(removal.Refusal)),
            _ => Done(new EditDone(
                EditAction.EnvRemove,
                EditOutcome.KeyRemoved,
                TerminalEdit.PathOf(preview.Entry!))
            {
                Names = [remove.Key],
                Entry = preview.Entry,
            }),
        };
    }

    /// <summary>The import's write, the plan the preview read.</summary>
    private static EditResult ApplyPull(Vault vault, EnvPullFile pull, EditPreview preview)
    {
        var plan = preview.Plan!;
        // On failure the reason gains a follow-up line saying nothing was imported. A successful
        // result is named by project and environment rather than by one item.
        return new EnvStore(vault).TryApply(plan, out var message)
            ? Done(new EditDone(
                EditAction.EnvPull,
                EditOutcome.Imported,
                pull.Project + "/" + pull.Environment)
            {
                Keys = plan.Keys,
                CreatesHome = plan.CreatesHome,
            })
            : new EditResult
            {
                Refusal = new EditRefusal(EditRefusalKind.Conflict, message)
                {
                    Then = ["Nothing was imported."],
                },
            };
    }

    /// <summary>The tags the preview decided, added or removed.</summary>
    private static EditResult ApplyTag(Vault vault, TagItem change, EditPreview preview)
    {
        var entry = preview.Entry!;
        // Tagging writes the single member tag the check planned. Untagging removes every matching
        // tag the check found.
        if (change.Tagging)
        {
            vault.AddTag(entry, preview.Tags![0]);
        }
        else
        {
            vault.RemoveTags(entry, preview.Tags!);
        }
        // The result names the tags from the preview, so the answer matches what was approved.
        return Done(new EditDone(
            change.Action,
            change.Tagging ? EditOutcome.Tagged : EditOutcome.Untagged,
            TerminalEdit.PathOf(entry))
        {
            Names = preview.Tags!,
            Entry = entry,
        });
    }
}
