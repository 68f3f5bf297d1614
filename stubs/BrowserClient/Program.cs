/*
 * Stands in for the browser extension and the native-messaging host that relays it to the app
 * (neither is in this repo): it connects to the app's pipe through the Core's BrowserLink, sends
 * one browser frame built from the command line, and prints the reply as the JSON it came as.
 *
 *   browser-client [--pipe NAME] KIND [name=value ...]
 *
 * The pipe is --pipe, else QUALELIA_APPROVER. KIND is pair, check, list, fill, show or lock.
 * Fields: key= (the extension's identification key, base64 of 32 bytes; pair makes and prints
 * one when none is given), pairing=, url=, submit=, uuid=, vault=, what= (open, newlogin,
 * unlock, passwords) and name= (show's vault name). The app locks only for a connection that
 * checked its pairing, so lock sends check first on the same connection when pairing= is given.
 */
using System.Security.Cryptography;
using System.Text;
using Qualelia.Core.Ipc;

var arguments = args.ToList();
var at = arguments.IndexOf("--pipe");
string? pipe = null;
if (at >= 0 && at + 1 < arguments.Count)
{
    pipe = arguments[at + 1];
    arguments.RemoveRange(at, 2);
}
pipe ??= Environment.GetEnvironmentVariable("QUALELIA_APPROVER");
if (pipe is null || arguments.Count == 0)
{
    Console.Error.WriteLine("usage: browser-client [--pipe NAME] pair|check|list|fill|show|lock [name=value ...]");
    return 2;
}

var kind = arguments[0];
var fields = arguments.Skip(1).Select(static pair => pair.Split('=', 2)).ToDictionary(static pair => pair[0], static pair => pair.Length > 1 ? pair[1] : string.Empty);
string Field(string name, string otherwise = "") => fields.TryGetValue(name, out var value) ? value : otherwise;

var key = Field("key");
if (kind == "pair" && key.Length == 0)
{
    // A new extension makes its key once and keeps it; this one prints it for the next requests.
    key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    Console.Error.WriteLine($"key={key}");
}

await using var link = await BrowserLink.TryConnectAsync(pipe, TimeSpan.FromSeconds(5), CancellationToken.None);
if (link is null)
{
    Console.Error.WriteLine($"nothing listens on {pipe}");
    return 1;
}

var vault = Field("vault");
if (kind == "lock" && Field("pairing").Length > 0)
{
    await link.CheckAsync(new BrowserCheckRequest(Field("pairing"), key) { Vault = vault }, CancellationToken.None);
}
object? reply = kind switch
{
    "pair" => await link.PairAsync(new BrowserPairRequest(key) { Vault = vault }, CancellationToken.None),
    "check" => await link.CheckAsync(new BrowserCheckRequest(Field("pairing"), key) { Vault = vault }, CancellationToken.None),
    "list" => await link.ListAsync(new BrowserListRequest(Field("pairing"), key, Field("url")) { SubmitUrl = Field("submit"), Vault = vault }, CancellationToken.None),
    "fill" => await link.ReleaseAsync(new BrowserReleaseRequest(Field("pairing"), key, Field("url"), Field("uuid"))
    {
        SubmitUrl = fields.GetValueOrDefault("submit"), Vault = vault,
    }, CancellationToken.None),
    "show" => await link.ShowAsync(new BrowserShowRequest(Enum.Parse<BrowserShow>(Field("what", "open"), ignoreCase: true))
    {
        VaultName = Field("name"), Url = Field("url"), Vault = vault,
    }, CancellationToken.None),
    "lock" => await link.LockAsync(new BrowserLockRequest { Vault = vault }, CancellationToken.None),
    _ => throw new ArgumentException($"{kind} is not a frame this client sends"),
};
if (reply is null)
{
    Console.Error.WriteLine("the app closed the connection without an answer");
    return 1;
}

Console.WriteLine(Encoding.UTF8.GetString(ApproverProtocol.Encode(reply)));
return 0;
