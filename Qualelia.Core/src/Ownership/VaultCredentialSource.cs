/*
 * The credential source behind a session: the vault unlocked at the moment of each read. An
 * agent's argument resolves as an item id (32 hex digits), as a path ("group/title"), or as a
 * title that one item alone carries; a title several carry is ambiguous, and TryChoose lists them.
 * Standard fields are read from the item, custom ones from its fields.
 */
using Qualelia.Core.Approval;

namespace Qualelia.Core.Ownership;

/// <summary>Reads credentials from the session's vault.</summary>
public sealed class VaultCredentialSource : ICredentialSource
{
    private readonly Func<Vault?> _vault;
    private readonly TimeProvider _clock;

    public VaultCredentialSource(Func<Vault?> vault, TimeProvider clock)
    {
        ArgumentNullException.ThrowIfNull(vault);
        _vault = vault;
        _clock = clock ?? TimeProvider.System;
    }

    public bool TryResolve(string entryArgument, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out EntryName? name, out CredentialFailure failure)
    {
        name = null;
        if (_vault() is not { } vault)
        {
            failure = CredentialFailure.VaultLocked;
            return false;
        }

        var found = Matching(vault, entryArgument);
        failure = found.Count switch
        {
            0 => CredentialFailure.NotFound,
            1 => CredentialFailure.None,
            _ => CredentialFailure.Ambiguous,
        };
        name = found.Count == 1 ? found[0] : null;
        return name is not null;
    }

    public bool TryChoose(string entryArgument, out IReadOnlyList<AnsweringItem> items, out CredentialFailure failure)
    {
        items = [];
        if (_vault() is not { } vault)
        {
            failure = CredentialFailure.VaultLocked;
            return false;
        }

        items = [.. Matching(vault, entryArgument).Select(name => vault.Find(name) is { } entry
            ? new AnsweringItem(name, entry.Username, entry.Url)
            : new AnsweringItem(name, string.Empty, string.Empty))];
        failure = items.Count > 1 ? CredentialFailure.Ambiguous : CredentialFailure.NotFound;
        return items.Count > 1;
    }

    public bool TryRead(EntryName name, string field, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ReleasedField? value, out CredentialFailure failure, out string unfilled)
    {
        value = null;
        unfilled = string.Empty;
        if (_vault() is not { } vault)
        {
            failure = CredentialFailure.VaultLocked;
            return false;
        }

        if (vault.Find(name) is not { } entry)
        {
            failure = CredentialFailure.NotFound;
            return false;
        }

        string? text = field switch
        {
            "password" => entry.Password,
            "username" => entry.Username,
            "url" => entry.Url,
            "notes" => entry.Notes,
            "title" => entry.Title,
            "totp" => null,
            _ => vault.Fields(name)?.FirstOrDefault(held => string.Equals(held.Name, field, StringComparison.Ordinal))?.Value,
        };
        if (field == "totp")
        {
            using var spec = vault.TotpSpecOf(name);
            var code = spec?.Code(_clock);
            value = code is null ? null : new ReleasedField(field, code.Value) { CurrentFor = code.Remaining };
            failure = code is null ? CredentialFailure.NoCode : CredentialFailure.None;
            return code is not null;
        }

        if (text is null)
        {
            failure = CredentialFailure.NoSuchField;
            return false;
        }

        if (text.Length == 0)
        {
            failure = CredentialFailure.Empty;
            return false;
        }

        value = new ReleasedField(field, text);
        failure = CredentialFailure.None;
        return true;
    }

    public bool TryReadAttachment(EntryName name, string attachment, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out ReleasedField? value, out CredentialFailure failure)
    {
        value = null;
        var vault = _vault();
        var data = vault?.AttachmentData(name, attachment);
        failure = vault is null ? CredentialFailure.VaultLocked : data is null ? CredentialFailure.NoSuchField : data.Length == 0 ? CredentialFailure.Empty : CredentialFailure.None;
        if (failure != CredentialFailure.None)
        {
            return false;
        }

        value = new ReleasedField("attachment", System.Text.Encoding.UTF8.GetString(data!));
        return true;
    }

    /// <summary>An item of a protected profile ("prod" and the like) always asks a person.</summary>
    public bool RequiresLiveApproval(EntryName name) =>
        Tags(name).Select(ProjectTag.Read).Any(tag => tag.Environment is { } environment && EnvProfileNames.IsProtected(environment));

    public IReadOnlyList<string> Tags(EntryName name) => _vault()?.Tags(name) ?? [];

    public string? ItemId(EntryName name) => _vault()?.EntryUuid(name);

    public bool IsProtected(EntryName name, string field) =>
        field == "password" || (_vault()?.Fields(name)?.Any(held => held.Name == field && held.IsProtected) ?? false);

    public EntryName? ItemNamed(string item) =>
        item.Length == 32 && item.All(char.IsAsciiHexDigit) ? _vault()?.EntryNameOf(item) : null;

    /// <summary>The items <paramref name="argument"/> can mean, reserved groups and the trash left out.</summary>
    private static List<EntryName> Matching(Vault vault, string argument)
    {
        if (argument.Length == 32 && argument.All(char.IsAsciiHexDigit) && vault.EntryNameOf(argument) is { } byId)
        {
            return [byId];
        }

        var path = EntryName.Parse(argument);
        if (!ReservedGroups.IsReserved(path.GroupPath) && vault.Find(path) is not null)
        {
            return [path];
        }

        return
        [
            .. vault.ReadEntries()
                .Where(entry => string.Equals(entry.Title, argument, StringComparison.Ordinal) && !ReservedGroups.IsReserved(entry.GroupPath))
                .Select(entry => new EntryName(entry.GroupPath, entry.Title) { Uuid = entry.Uuid }),
        ];
    }
}

/// <summary>Lists the items a bridge's exposure reaches, by name, field names and tags; never a value.</summary>
public sealed class VaultEntryNameLister
{
    private readonly Func<Vault?> _vault;

    public VaultEntryNameLister(Func<Vault?> vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        _vault = vault;
    }

    /// <summary>The entries <paramref name="exposure"/> admits, with the login details a search matches on (the username only where <paramref name="showsUsername"/>); false while the vault is locked.</summary>
    public bool TryIndex(EntryExposure exposure, bool showsUsername, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out IReadOnlyList<IndexedEntry>? index, out CredentialFailure failure)
    {
        ArgumentNullException.ThrowIfNull(exposure);
        index = null;
        failure = CredentialFailure.VaultLocked;
        if (_vault() is not { } vault)
        {
            return false;
        }

        // Both lists walk the entries outside the recycle bin in vault order, so they pair up one to one.
        index = AccessIndex.Admitted(vault.ReadTags().Zip(vault.ReadEntries(), (listed, entry) =>
            new IndexedEntry(listed, entry.Kind, Browser.WebOrigin.TryReadItem(entry.Url, out var origin) ? origin : null, showsUsername && entry.Username.Length > 0 ? entry.Username : null)), exposure);
        failure = default;
        return true;
    }

    /// <summary>The entries <paramref name="exposure"/> reaches, sorted by path; false while the vault is locked.</summary>
    public bool TryList(EntryExposure exposure, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out IReadOnlyList<ListedEntry>? names, out CredentialFailure failure)
    {
        ArgumentNullException.ThrowIfNull(exposure);
        names = null;
        if (_vault() is not { } vault)
        {
            failure = CredentialFailure.VaultLocked;
            return false;
        }

        names =
        [
            .. vault.ReadTags()
                .Select(entry => (entry, reach: exposure.Reach(entry.Name, entry.Tags)))
                .Where(static listed => listed.reach != ExposureReach.None)
                .Select(static listed => listed.entry.Within(listed.reach))
                .OrderBy(static entry => entry.Name.GroupPath, StringComparer.Ordinal)
                .ThenBy(static entry => entry.Name.Title, StringComparer.Ordinal),
        ];
        failure = CredentialFailure.None;
        return true;
    }
}
