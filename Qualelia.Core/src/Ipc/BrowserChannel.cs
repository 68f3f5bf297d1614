/*
 * Immutable records exchanged between the browser add-on and the desktop app: requests to release
 * an entry, show a screen or lock a vault, each carrying Vault and Session strings that default to
 * empty, and replies with an outcome and a reason.
 */
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;

namespace Qualelia.Core.Ipc;

public sealed record BrowserReleaseRequest(
    string Pairing,
    string IdentificationKey,
    string Url,
    string Uuid)
{
    /// <summary>
    /// Null when not set, unlike the other optional strings here, which default to empty.
    /// </summary>
    public string? SubmitUrl { get; init; }

    public string Vault { get; init; } = string.Empty;

    public string Session { get; init; } = string.Empty;

    /// <summary>
    /// Leaves out IdentificationKey, Vault and Session, so a new field added to this record also
    /// stays out of text output unless it is added here.
    /// </summary>
    public override string ToString() =>
        $"BrowserReleaseRequest {{ Pairing = {Pairing}, Url = {Url}, SubmitUrl = {SubmitUrl}, Uuid = {Uuid} }}";
}

public sealed record BrowserShowRequest(BrowserShow What)
{
    public string VaultName { get; init; } = string.Empty;

    public string Url { get; init; } = string.Empty;

    public string Vault { get; init; } = string.Empty;

    public string Session { get; init; } = string.Empty;
}

public sealed record BrowserLockRequest
{
    public string Vault { get; init; } = string.Empty;

    public string Session { get; init; } = string.Empty;
}

public sealed record BrowserReply(BrowserOutcome Outcome, string Reason)
{
    public string? Pairing { get; init; }
}

public sealed record BrowserLogin(string Login, string Password, string Name, string Uuid)
{
    /// <summary>
    /// Prints only Uuid, so Login, Password and Name never appear.
    /// </summary>
    public override string ToString() => "BrowserLogin { Uuid = " + Uuid + " }";
}

public sealed record BrowserFillReply(BrowserOutcome Outcome, string Reason)
{
    public IReadOnlyList<BrowserLogin> Logins { get; init; } = Array.Empty<BrowserLogin>();

    /// <summary>
    /// Prints the login count rather than the logins themselves, and leaves Reason out.
    /// </summary>
    public override string ToString() =>
        $"BrowserFillReply {{ Outcome = {Outcome}, Logins = {Logins.Count} }}";
}
