/*
 * Scoped tokens: a script or CI job presents one to get one project stage's variables (or one key
 * of it) without a prompt. The vault keeps a record per token in .qualelia/tokens: its id, name,
 * scope, when it stops, and the SHA-256 of the token, never the token itself, which is shown once
 * when it is made. A token is only honoured as the vault's file holds it, so one made or revoked
 * but not saved yet is refused. Scopes read "read:<project>/<stage>/<key or *>"; a protected
 * stage is never in a token's reach.
 */
using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Qualelia.Core.Tokens;

/// <summary>One scoped token as the vault keeps it.</summary>
public sealed record ScopedToken(string Id, string Name, string Scope, DateTimeOffset Created, DateTimeOffset Expires, string Hash)
{
    /// <summary>The reserved group the records live in.</summary>
    public const string Group = ReservedGroups.Root + "/tokens";

    /// <summary>The record's field.</summary>
    public const string RecordField = "token";

    /// <summary>The token as the log names it.</summary>
    public TokenInfo Info => new(Id, Name);

    /// <summary>The start of the token, which is no secret: enough to tell tokens apart in a list.</summary>
    public string Preview => ScopedTokens.Prefix + Id + "_…";

    internal string ToJson() => JsonSerializer.Serialize(new Dictionary<string, string>
    {
        ["id"] = Id,
        ["name"] = Name,
        ["scope"] = Scope,
        ["created"] = Created.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
        ["expires"] = Expires.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture),
        ["hash"] = Hash,
    });

    internal static ScopedToken? TryRead(string json)
    {
        try
        {
            var values = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
            return values is null ? null : new ScopedToken(values["id"], values["name"], values["scope"],
                DateTimeOffset.Parse(values["created"], CultureInfo.InvariantCulture),
                DateTimeOffset.Parse(values["expires"], CultureInfo.InvariantCulture), values["hash"]);
        }
        catch (Exception exception) when (exception is JsonException or KeyNotFoundException or FormatException)
        {
            return null;
        }
    }
}

/// <summary>Making, listing, revoking and checking scoped tokens.</summary>
public static class ScopedTokens
{
    /// <summary>What every token starts with.</summary>
    public const string Prefix = "qlt_";

    /// <summary>Makes a token for <paramref name="scope"/> that stops after <paramref name="lasts"/>, records it, and returns the token itself, which nothing keeps.</summary>
    public static string Mint(Vault vault, string name, string scope, TimeSpan lasts, TimeProvider clock, out ScopedToken made)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        if (!IsScope(scope, out var problem))
            throw new ArgumentException(problem, nameof(scope));
        var id = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));
        var token = Prefix + id + "_" + Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));
        var now = clock.GetUtcNow();
        made = new ScopedToken(id, name.Trim(), scope.Trim(), now, now + lasts, HashOf(token));
        vault.WriteRecord(new EntryName(ScopedToken.Group, id), Agents.AcafIds.Agent, ScopedToken.RecordField, made.ToJson());
        return token;
    }

    /// <summary>The vault's tokens, newest first.</summary>
    public static IReadOnlyList<ScopedToken> List(Vault vault)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return [.. vault.ReadRecords(ScopedToken.Group, ScopedToken.RecordField)
            .Select(record => ScopedToken.TryRead(record.Value)).OfType<ScopedToken>()
            .OrderByDescending(token => token.Created)];
    }

    /// <summary>Forgets the token, so it stops working once the vault is saved.</summary>
    public static bool Revoke(Vault vault, string id)
    {
        ArgumentNullException.ThrowIfNull(vault);
        return vault.DeleteForGood(new EntryName(ScopedToken.Group, id));
    }

    /// <summary>Whether <paramref name="token"/> is one the vault's file holds and whose time is not up.</summary>
    public static TokenCheck Check(Vault vault, string token, DateTimeOffset now, out ScopedToken? found)
    {
        ArgumentNullException.ThrowIfNull(vault);
        found = null;
        var parts = (token ?? string.Empty).Split('_', 3);
        if (parts.Length != 3 || parts[0] + "_" != Prefix || parts[1].Length != 8 || parts[2].Length == 0)
            return TokenCheck.Malformed;
        switch (vault.ReadSavedRecords(ScopedToken.Group, ScopedToken.RecordField, out var records))
        {
            case SavedRead.Unsaved:
                return TokenCheck.Unsaved;
            case SavedRead.ChangedOnDisk:
                return TokenCheck.ChangedOnDisk;
            case SavedRead.Unreadable:
                return TokenCheck.Unreadable;
        }

        var held = records!.Select(record => ScopedToken.TryRead(record.Value))
            .FirstOrDefault(record => record is not null && record.Id == parts[1]);
        if (held is null || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(held.Hash), Encoding.ASCII.GetBytes(HashOf(token!))))
            return TokenCheck.Unknown;
        found = held;
        return held.Expires <= now ? TokenCheck.Expired : TokenCheck.Valid;
    }

    /// <summary>Whether <paramref name="scope"/> reads as a token's scope; the problem when not.</summary>
    public static bool IsScope(string? scope, out string? problem)
    {
        problem = null;
        var parts = Parts(scope);
        if (parts is null)
            problem = "write the scope as read:project/stage/KEY, or * for the whole stage";
        else if (EnvProfileNames.IsProtected(parts[1]))
            problem = $"'{parts[1]}' is a protected stage, which is asked every time and never given to a token";
        return problem is null;
    }

    /// <summary>The keys of <paramref name="project"/>'s <paramref name="profile"/> the scope reaches: null for none, empty for all.</summary>
    public static IReadOnlyList<string>? Reach(string scope, string project, string profile) =>
        Parts(scope) is { } parts && parts[0] == project && parts[1] == profile && !EnvProfileNames.IsProtected(profile)
            ? parts[2] == "*" ? [] : [parts[2]]
            : null;

    private static string[]? Parts(string? scope)
    {
        if (scope is null || !scope.Trim().StartsWith("read:", StringComparison.Ordinal))
            return null;
        var parts = scope.Trim()["read:".Length..].Split('/');
        return parts.Length == 3 && parts.All(part => part.Length > 0 && !part.Any(char.IsWhiteSpace)) ? parts : null;
    }

    private static string HashOf(string token) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(token)));
}
