/*
 * Sorts a vault entry into the kind the list shows it under, and gives each kind its label and
 * glyph name. `Of` maps the stored kind to a displayed kind and falls back on which fields are
 * filled in. The two-argument `Of` then passes that result through `Tagged`, where certain tags
 * can override it. `Label` and `Icon` turn the final kind into the word and the glyph name the
 * list uses.
 */
namespace Qualelia.App.ViewModels;

using System;
using System.Linq;
using Qualelia.App.Resources;

/// <summary>
/// Which sort of record an entry is, as the list draws it - the word for it, and the
/// glyph beside it.
/// </summary>
internal static class EntryKinds
{
    /// <summary>The sort its entry is listed under.</summary>
    /// <remarks>
    /// An entry without a recognised kind is a login when it has a username or URL, a note
    /// when it holds only notes, and a password otherwise.
    /// </remarks>
    internal static EntryKind Of(Qualelia.Core.VaultEntry entry)
    {
        // A null entry throws before any field is read.
        ArgumentNullException.ThrowIfNull(entry);

        // Recognised stored kinds map one to one. Any other value falls through to the guards,
        // which are tried in order. For example, username "bob" gives Login. An empty username,
        // URL and password with notes "x" gives Note. Everything empty gives Password.
        return entry.Kind switch
        {
            Qualelia.Core.ItemKind.Login => EntryKind.Login,
            Qualelia.Core.ItemKind.SecureNote => EntryKind.Note,
            Qualelia.Core.ItemKind.ApiKey => EntryKind.ApiKey,
            Qualelia.Core.ItemKind.Database => EntryKind.Database,
            Qualelia.Core.ItemKind.Server => EntryKind.Server,
            Qualelia.Core.ItemKind.Card => EntryKind.Card,
            Qualelia.Core.ItemKind.Identity => EntryKind.Identity,
            Qualelia.Core.ItemKind.SshKey => EntryKind.SshKey,
            Qualelia.Core.ItemKind.Wifi => EntryKind.Wifi,
            Qualelia.Core.ItemKind.Environment => EntryKind.Environment,
            _ when entry.Username.Length > 0 || entry.Url.Length > 0 => EntryKind.Login,
            _ when entry.Password.Length == 0 && entry.Notes.Length > 0 => EntryKind.Note,
            _ => EntryKind.Password,
        };
    }

    /// <summary>
    /// The sort an entry is listed under, with its tags taken into account.
    /// </summary>
    internal static EntryKind Of(Qualelia.Core.VaultEntry entry,
        System.Collections.Generic.IEnumerable<string> tags)
    {
        return Tagged(Of(entry), tags);
    }

    /// <summary>
    /// <paramref name="kind"/>, or the sort the entry's own tags make of it. A card or
    /// identity tag wins over the kind; a plain password filed under an environment
    /// project tag is listed as an environment.
    /// </summary>
    internal static EntryKind Tagged(EntryKind kind, System.Collections.Generic.IEnumerable<string> tags)
    {
        ArgumentNullException.ThrowIfNull(tags);

        // The tags are copied into a list once because up to three checks enumerate them.
        var list = tags.ToList();

        // Card is checked before Identity, so an entry tagged with both is listed as Card.
        // Matching ignores case, so "credit card" counts.
        if (System.Linq.Enumerable.Contains(list, "Credit Card",
                StringComparer.OrdinalIgnoreCase))
        {
            return EntryKind.Card;
        }
        if (System.Linq.Enumerable.Contains(list, "Identity",
                StringComparer.OrdinalIgnoreCase))
        {
            return EntryKind.Identity;
        }

        // Only the Password kind is promoted. A Login with an environment project tag stays a
        // Login.
        if (kind == EntryKind.Password
            && System.Linq.Enumerable.Any(list, static tag =>
                Qualelia.Core.ProjectTag.Read(tag) is { Kind: Qualelia.Core.ProjectTagKind.Member, Environment: not null }))
        {
            return EntryKind.Environment;
        }

        return kind;
    }

    /// <summary>The word for a sort - what the list, its filter and the type picker call it.</summary>
    internal static string Label(EntryKind kind) => kind switch
    {
        EntryKind.Login => Strings.Login,
        EntryKind.Note => "Note",
        EntryKind.ApiKey => "API key",
        EntryKind.Database => "Database",
        EntryKind.Server => "Server",
        EntryKind.Card => "Card",
        EntryKind.Identity => "Identity",
        EntryKind.SshKey => "SSH key",
        EntryKind.Wifi => "Wi-Fi",
        EntryKind.Environment => "Environment",
        _ => Strings.Password
    };

    /// <summary>The name of the glyph drawn beside a sort.</summary>
    internal static string Icon(EntryKind kind) => kind switch
    {
        EntryKind.Login => "globe",
        EntryKind.Note => "file-text",
        EntryKind.ApiKey => "key",
        EntryKind.Database => "database",
        EntryKind.Server => "server",
        EntryKind.Card => "credit-card",
        EntryKind.Identity => "id-card",
        EntryKind.SshKey => "key-square",
        EntryKind.Wifi => "wifi",
        EntryKind.Environment => "braces",
        _ => "lock"
    };
}
