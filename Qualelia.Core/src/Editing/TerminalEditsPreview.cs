/*
 * Builds each edit kind's check. Each one looks up what the edit touches, refuses what cannot be
 * done, and returns an unchanged result where the vault already holds the outcome. Otherwise it
 * writes the sentences the person approves. Paths, names and values are sanitized before they
 * enter a sentence, and Planting adds a sentence for every placeholder a written value would fill
 * or is refused for. The environment checks build the store's write plan here and keep it on the
 * preview, which Apply later writes as it is.
 */
using System.Linq;
using Qualelia.Core.Approval;

namespace Qualelia.Core.Editing;

public static partial class TerminalEdits
{
    /// <summary>
    /// Refuses an item that already exists. Otherwise it describes the new item and any value it
    /// carries, and notes when its path would also resolve to another item.
    /// </summary>
    private static EditCheck CheckAdd(Vault vault, AddItem add)
    {
        var path = TerminalEdit.PathOf(add.Name);
        if (vault.Find(add.Name) is not null)
        {
            return Refused(EditRefusalKind.Invalid, "'" + path + "' already exists");
        }
        // The name was not found as a name, but its path string may still resolve to another item.
        // The add then goes ahead with a warning and SharesPath set.
        var colliding = vault.Find(path) is not null;

        var carried = new List<string>();
        // Empty strings count as not sent. With all three present, the sentence ends ", and the
        // username, URL and notes the terminal sent".
        if (add.Username.Length > 0)
        {
            carried.Add("username");
        }
        if (add.Url.Length > 0)
        {
            carried.Add("URL");
        }
        if (add.Notes.Length > 0)
        {
            carried.Add("notes");
        }
        var extras = carried.Count == 0
            ? string.Empty
            : ", and the " + Joined(carried) + " the terminal sent";
        // A null password is described as "a password".
        var described = add.Password?.Describe("password") ?? "a password";
        // A new item holds no fields yet, so placeholders are judged against an empty list of
        // inputs.
        List<string> says =
        [
            $"Creates {Shown(path)} with {described}{extras}.",
            .. Planting([
                new Written("Its new password", add.Password?.Text, "Password"),
                new Written("Its new username", add.Username, "UserName"),
                new Written("Its new URL", add.Url, "URL"),
                new Written("Its new notes", add.Notes, "Notes") { Plural = true },
            ], () => []),
        ];
        if (colliding)
        {
            says.Add(Shown(path) + " then names two items, and qualelia get refuses that path"
                + " until one is renamed.");
        }
        return Ready(new EditPreview(EditAction.Add, Shown(path), says) { SharesPath = colliding });
    }

    private static EditCheck CheckSet(Vault vault, SetPassword set)
    {
        var path = TerminalEdit.PathOf(set.Name);
        var existing = vault.Find(set.Name);
        // Creatability is tested only when the item is absent. An existing item is always
        // replaceable here.
        if (existing is null && !Vault.IsCreatable(set.Name, out var reason))
        {
            return Refused(EditRefusalKind.Invalid, reason);
        }
        var described = set.Password?.Describe("password") ?? "a password";
        var what = existing is null
            ? $"Creates {Shown(path)} with {described}."
            : $"Replaces the password of {Shown(path)} with {described}"
                + "; the old one stays in its history.";
        // The new password's placeholders are judged against the item's existing fields, or
        // against none when the item will be created.
        List<string> says =
        [
            what,
            .. Planting(
                [new Written("Its new password", set.Password?.Text, "Password")],
                () => Held(vault, set.Name, [])),
        ];
        // Creates records the decision, so ApplySet chooses between creating and updating from the
        // check rather than from a second lookup.
        return Ready(new EditPreview(EditAction.Set, Shown(path), says)
        {
            Creates = existing is null,
        });
    }

    private static EditCheck CheckFields(Vault vault, SetFields set)
    {
        var path = TerminalEdit.PathOf(set.Name);
        var current = vault.Fields(set.Name);
        // A null field list means there is no item, and this edit never creates one.
        if (current is null)
        {
            return Refused(
                EditRefusalKind.NotFound,
                "no item '" + Shown(path) + "'; --field writes to an item that already exists");
        }
        // --plain only applies to new fields. Naming any field the item already has, compared
        // ordinally, refuses the whole edit.
        if (set.Plain)
        {
            var taken = set.Fields.FirstOrDefault(field =>
                current.Any(existing => string.Equals(existing.Name, field.Name, StringComparison.Ordinal)));
            if (taken is not null)
            {
                return new EditCheck
                {
                    Refusal = new EditRefusal(
                        EditRefusalKind.Invalid,
                        "'" + Shown(taken.Name) + "' already exists and keeps its protection;"
                            + " --plain applies only to a new field")
                    {
                        Then = ["Nothing was written."],
                    },
                };
            }
        }
        var names = Joined([.. set.Fields.Select(field => Shown(field.Name))]);
        var what = $"Sets {names} on {Shown(path)} to values the terminal sent;"
            + " the item's earlier state stays in its history.";
        // Each field's value may refer to the item's present fields or to any field this same edit
        // writes.
        List<string> says =
        [
            what,
            .. Planting([.. set.Fields.Select(
                field => new Written("The new value of " + Shown(field.Name), field.Value, field.Name))],
                () =>
                {
                    var held = new List<string>();
                    held.AddRange(current.Select(field => field.Name));
                    held.AddRange(set.Fields.Select(field => field.Name));
                    return held;
                }),
        ];
        if (set.Plain)
        {
            says.Add("A new field is written plain, not protected.");
        }
        return Ready(new EditPreview(EditAction.SetFields, Shown(path), says));
    }

    private static EditCheck CheckRemove(Vault vault, RemoveItem remove)
    {
        // A missing item is told apart from a group with the same path, so the refusal can say
        // that a group cannot be removed.
        if (vault.Find(remove.Item) is null)
        {
            var isGroup = vault.ReadGroupPaths(true)
                .Contains(remove.Item, StringComparer.Ordinal);
            return Refused(
                EditRefusalKind.NotFound,
                isGroup ? "'" + remove.Item + "' is a group; only items can be removed" : "no item '" + remove.Item + "'");
        }
        // Whether the vault recycles decides both the sentence and the Recycles flag.
        var recycles = vault.RecyclesDeletedEntries;
        return Ready(new EditPreview(
            EditAction.Remove,
            Shown(remove.Item),
            [recycles
                ? "Moves " + Shown(remove.Item) + " to the Trash, where it can be restored."
                : "Removes " + Shown(remove.Item) + " for good: this vault has no Trash."])
        { Recycles = recycles });
    }

    private static EditCheck CheckRotate(Vault vault, RotatePassword rotate)
    {
        var path = TerminalEdit.PathOf(rotate.Name);
        // Only the recipe is described. The edit carries no value text at check time, so no
        // placeholder sentence is built.
        return vault.Find(rotate.Name) is null
            ? Refused(EditRefusalKind.NotFound, "no item named " + Shown(path))
            : Ready(new EditPreview(
                EditAction.Rotate,
                Shown(path),
                [$"Replaces the password of {Shown(path)} with a generated" +
                    $" {rotate.Recipe.Describe("password")}; the old one stays in its history."]));
    }

    private static EditCheck CheckRemoveField(Vault vault, RemoveField remove)
    {
        var entry = vault.Find(remove.Item);
        if (entry is null)
        {
            return Refused(EditRefusalKind.NotFound, "no item '" + remove.Item + "'");
        }
        // Field names are matched ordinally, so a field that differs only by case counts as
        // absent.
        var held = (vault.Fields(EntryName.Of(entry)) ?? [])
            .Any(field => string.Equals(field.Name, remove.Field, StringComparison.Ordinal));
        return held
            ? Ready(new EditPreview(
                EditAction.RemoveField,
                Shown(entry.Path),
                [$"Removes the field {Shown(remove.Field)} from {Shown(entry.Path)}"
                    + "; its value stays in history."]))
            : Refused(EditRefusalKind.NotFound, $"'{Shown(entry.Path)}' has no field '{remove.Field}'");
    }

    private static EditCheck CheckEnvSet(Vault vault, EnvSetKey set)
    {
        // A named entry that is not found refuses the edit. When no entry is named, entry is left
        // null for the store's plan.
        if (!TryEntry(vault, set.Entry, out var entry, out var problem))
        {
            return Refused(EditRefusalKind.NotFound, problem);
        }
        var home = Shown(set.Project) + "/" + set.Environment;
        // Without value text there is nothing to plan, so the preview gets a home but no sentences
        // and no plan.
        if (set.Value?.Text is not { } text)
        {
            return Ready(new EditPreview(EditAction.EnvSet, home, []));
        }

        // The store plans a single key, so its plan lists one write, read below as Keys[0].
        var plan = new EnvStore(vault).Plan(
            set.Project,
            set.Environment,
            [new(set.Key, text)],
            entry);
        if (plan.Refusal is { } refusal)
        {
            return Refused(EditRefusalKind.Invalid, Prose(refusal));
        }

        var written = plan.Keys[0];
        // A value already stored unchanged produces an unchanged result instead of a preview.
        // Apply reports it done only when no preview was shown.
        if (written.Change == EnvWriteChange.Unchanged)
        {
            return new EditCheck
            {
                Unchanged = new EditDone(EditAction.EnvSet, EditOutcome.Unchanged, TerminalEdit.PathOf(written.Entry))
                {
                    Names = [set.Key],
                    Keys = plan.Keys,
                    Entry = written.Entry,
                },
            };
        }
        var item = ApprovalPrompt.Shown(written.Entry);
        var value = set.Value.Describe("value");
        var what = written.Change == EnvWriteChange.New
            ? $"Adds {Name(set.Key)} to {home} on {item} with {value}."
            : $"Replaces {Name(set.Key)} on {item} with {value}"
                + "; the old value stays in the item's history.";
        // The value may name fields on the target item, plus the field this write lands in.
        List<string> says =
        [
            what,
            .. Planting(
                [new Written("The new value of " + Name(set.Key), text, written.Field)],
                () => Held(vault, written.Entry, [written.Field])),
        ];
        // When the plan creates its home item, a sentence names the tag that item receives.
        if (plan.CreatesHome)
        {
            says.Add($"Creates {item} and tags it {plan.Tag}.");
        }
        return Ready(new EditPreview(EditAction.EnvSet, item, says)
        {
            Entry = written.Entry,
            Plan = plan,
        });
    }

    private static EditCheck CheckEnvRemove(Vault vault, EnvRemoveKey remove)
    {
        if (!TryEntry(vault, remove.Entry, out var named, out var problem))
        {
            return Refused(EditRefusalKind.NotFound, problem);
        }

        var listing = EnvResolution.List(vault, remove.Project, remove.Environment);
        if (listing.Outcome != EnvOutcome.Resolved)
        {
            return Refused(
                EditRefusalKind.NotFound,
                listing.Outcome == EnvOutcome.NoProject
                    ? "no env set for '" + remove.Project + "'"
                    : $"'{remove.Project}' has no '{remove.Environment}' stage");
        }
        // A key matches ordinally, and when an entry was named, only that entry's source counts.
        var matching = listing.Sources
            .Where(source => string.Equals(source.Key, remove.Key, StringComparison.Ordinal)
                && (named is null || source.Entry == named))
            .ToList();
        if (matching.Count == 0)
        {
            // For the dev stage the message leaves the stage name out. Every other stage is named.
            return Refused(
                EditRefusalKind.NotFound,
                string.Equals(remove.Environment, "dev", StringComparison.Ordinal)
                    ? $"'{remove.Project}' has no variable '{remove.Key}'"
                    : $"'{remove.Project}' has no variable '{remove.Key}'"
                        + $" in its '{remove.Environment}' stage");
        }
        if (matching.Count > 1)
        {
            // Item names are sorted ordinally so the listed conflict reads the same each time.
            var listed = string.Join(", ", matching.Select(source => ApprovalPrompt.Shown(source.Entry)).Order(StringComparer.Ordinal));
            return Refused(
                EditRefusalKind.Conflict,
                remove.Key + " is on more than one item (" + listed + "); name the one to remove from with --entry");
        }
        var item = ApprovalPrompt.Shown(matching[0].Entry);
        // The single matching entry rides on the preview, so ApplyEnvRemove removes from that
        // item.
        return Ready(new EditPreview(
            EditAction.EnvRemove,
            item,
            [$"Removes {Name(remove.Key)} from {item} in {Shown(remove.Project)}/{remove.Environment}"
                + "; its value stays in the item's history."])
        { Entry = matching[0].Entry });
    }

    private static EditCheck CheckPull(Vault vault, EnvPullFile pull)
    {
        // A file that does not parse is refused with its problem count, for example "the file has
        // 2 problems; nothing was imported".
        if (!DotEnv.TryParse(pull.Text, out var imported))
        {
            return Refused(EditRefusalKind.Invalid, "the file has " + Count(imported.Problems.Count, "problem") + "; nothing was imported");
        }
        if (!TryEntry(vault, pull.Entry, out var named, out var problem))
        {
            return Refused(EditRefusalKind.NotFound, problem);
        }
        var writePlan = EnvImport.Plan(new EnvStore(vault), pull.Project, pull.Environment, imported, named);
        if (writePlan.Refusal is { } refusal)
        {
            return Refused(EditRefusalKind.Invalid, Prose(refusal));
        }
        var home = pull.Project + "/" + pull.Environment;
        // When no key is created or updated, the pull gives an unchanged result rather than a
        // preview.
        if (writePlan.Created.Count + writePlan.Updated.Count == 0)
        {
            return new EditCheck
            {
                Unchanged = new EditDone(EditAction.EnvPull, EditOutcome.Unchanged, home)
                {
                    Keys = writePlan.Keys,
                },
            };
        }

        // The first sentence counts only writes: 2 created and 1 updated with 4 unchanged reads
        // "Imports 3 variables into …: 2 new, 1 updated, 4 unchanged". Placeholders are then
        // judged per target item, against that item's fields plus the fields this import writes to
        // it.
        List<string> says =
        [
            FormattableString.Invariant($"Imports {Count(writePlan.Created.Count + writePlan.Updated.Count, "variable")} into {Shown(home)}: {writePlan.Created.Count} new, {writePlan.Updated.Count} updated, {writePlan.Unchanged} unchanged."),
            .. writePlan.ToWrite.SelectMany(writes => Planting(
                [.. writes.Select(key => new Written(
                    "On " + ApprovalPrompt.Shown(writes.Key) + ", " + Name(key.Key),
                    writePlan.Value(key.Key),
                    key.Field) { Item = "that item" })],
                () => Held(vault, writes.Key, writePlan.Keys.Where(key => key.Entry == writes.Key).Select(key => key.Field)))),
        ];
        // Unchanged keys are left out, and the rest are grouped by item and by created or updated,
        // giving one sentence per pair.
        foreach (var group in writePlan.Keys.Where(key => key.Change != EnvWriteChange.Unchanged)
            .GroupBy(key => (key.Entry, key.Change)))
        {
            var names = Joined([.. group.Select(key => Name(key.Key))]);
            says.Add(group.Key.Change == EnvWriteChange.New
                ? $"New on {ApprovalPrompt.Shown(group.Key.Entry)}: {names}."
                : $"Updated on {ApprovalPrompt.Shown(group.Key.Entry)}: {names};"
                    + " the previous values stay in the item's history.");
        }
        if (writePlan.CreatesHome)
        {
            says.Add($"Creates {ApprovalPrompt.Shown(writePlan.Home)} and tags it into {Shown(home)}.");
        }
        return Ready(new EditPreview(EditAction.EnvPull, Shown(home), says) { Plan = writePlan });
    }

    private static EditCheck CheckTag(Vault vault, TagItem change, EditScene scene)
    {
        var entry = vault.Find(change.Item);
        if (entry is null)
        {
            return Refused(EditRefusalKind.NotFound, "no item '" + change.Item + "'");
        }
        var name = EntryName.Of(entry);
        // Items in qualelia's reserved groups take no environment tags.
        if (ReservedGroups.IsReserved(name.GroupPath))
        {
            return Refused(
                EditRefusalKind.Invalid,
                Shown(entry.Path) + " is in qualelia's own group; it belongs to no environment");
        }
        // Only member tags for exactly this project and environment count, and a missing tag list
        // counts as none.
        var found = (vault.Tags(name) ?? [])
            .Where(held => ProjectTag.Read(held) is { Kind: ProjectTagKind.Member } tag
                && string.Equals(tag.Project, change.Project, StringComparison.Ordinal)
                && string.Equals(tag.Environment, change.Environment, StringComparison.Ordinal))
            .ToList();
        // Tagging is already done when a matching tag exists, and untagging when none does. Either
        // case yields an unchanged result.
        var already = change.Tagging ? found.Count > 0 : found.Count == 0;
        if (already)
        {
            return new EditCheck
            {
                Unchanged = new EditDone(change.Action, EditOutcome.Unchanged, entry.Path)
                {
                    Entry = name,
                },
            };
        }
        ProjectTag.TryFor(change.Project, change.Environment, out var member, out _);
        // Tagging plans the one member tag for this project and environment. Untagging plans every
        // matching tag found, which may be several.
        List<string> tags = change.Tagging ? [member!] : found;
        var sentences = ProjectTagChange.Preview(
            vault,
            name,
            tags,
            change.Tagging).Describe();
        // The planned tags and their sentences are kept on the preview so ApplyTag writes exactly
        // these.
        return Ready(new EditPreview(change.Action, Shown(entry.Path), sentences)
        {
            Entry = name,
            Tags = tags,
            TagSentences = sentences,
        });
    }
}
