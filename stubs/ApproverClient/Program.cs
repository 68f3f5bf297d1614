/*
 * Stands in for the command-line program and the MCP bridge that agents and terminals run (the
 * qualelia CLI, not in this repo): it connects to a vault's approver pipe through the Core's
 * ApproverClient, attaches, sends one request built from the command line, and prints the reply
 * frame as the JSON it came as.
 *
 *   approver-client [--pipe NAME] [--vault PATH] [--label LABEL] KIND [name=value ...]
 *
 * The pipe is --pipe, else QUALELIA_APPROVER. KIND is attach, names, credential, find, env-profile,
 * token-env, run, shell-load, shell-alive, save, set, item_change, edit (action=add, set, remove,
 * remove-field, env-set or env-remove), rules-change or lock. Fields
 * name the request's members (entry=, field=, reason=, project=, profile=, command="a b", ...);
 * lists (expose=, keys=, items=) are comma-separated, items= as entry:field pairs.
 */
using System.Text;
using Qualelia.Core;
using Qualelia.Core.Editing;
using Qualelia.Core.Ipc;

// Parses the command line, connects to the approver pipe, attaches and, unless KIND is attach or
// the attach does not yield a session, sends one request and prints the reply bytes as UTF-8 text.
// Option takes a flag and its value out of the argument list, so what is left starts with KIND.
// Each later name=value goes into the field dictionary, where a repeated name throws and a missing
// '=' gives an empty value. The session from the attach reply goes into every request the switch
// builds, and shell-alive reuses the shell-load request but encodes it with alive set. Exit codes
// are 2 for usage, 1 for no listener, a hang-up or a refused attach, 130 when Ctrl-C withdraws the
// exchange, and 0 otherwise.
var arguments = args.ToList();
string? Option(string name)
{
    var at = arguments.IndexOf(name);
    if (at < 0 || at + 1 >= arguments.Count)
    {
        return null;
    }

    var value = arguments[at + 1];
    arguments.RemoveRange(at, 2);
    return value;
}

var pipe = Option("--pipe") ?? Environment.GetEnvironmentVariable("QUALELIA_APPROVER");
var vault = Option("--vault") ?? string.Empty;
var label = Option("--label") ?? "approver-client";
if (pipe is null || arguments.Count == 0)
{
    Console.Error.WriteLine("usage: approver-client [--pipe NAME] [--vault PATH] [--label LABEL] KIND [name=value ...]");
    return 2;
}

var kind = arguments[0];
var fields = arguments.Skip(1).Select(static pair => pair.Split('=', 2)).ToDictionary(static pair => pair[0], static pair => pair.Length > 1 ? pair[1] : string.Empty);
string Field(string name, string otherwise = "") => fields.TryGetValue(name, out var value) ? value : otherwise;
IReadOnlyList<string> List(string name) => Field(name).Split(',', StringSplitOptions.RemoveEmptyEntries);
IReadOnlyList<string> Words(string name) => Field(name).Split(' ', StringSplitOptions.RemoveEmptyEntries);
// A stated value= goes as it is; without one the holder generates it.
NewSecret Secret() => fields.TryGetValue("value", out var value) ? NewSecret.Of(value) : NewSecret.Generated(SecretRecipe.Default);

await using var client = await ApproverClient.TryConnectAsync(pipe, TimeSpan.FromSeconds(5), CancellationToken.None);
if (client is null)
{
    Console.Error.WriteLine($"nothing listens on {pipe}");
    return 1;
}

using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) =>
{
    // Ctrl-C withdraws the pending request rather than leaving its prompt up.
    e.Cancel = true;
    stop.Cancel();
};

var attach = new AttachRequest(vault) { Client = new AttachClient("approver-client", CoreInfo.Version, label, Environment.CurrentDirectory), Exposure = List("expose") };
const string HungUp = "the vault's holder closed the connection without an answer";
var attached = await client.AttachAsync(attach, stop.Token);
if (attached is null)
{
    // A locked vault's pipe hangs up on every connection.
    Console.Error.WriteLine(HungUp);
    return 1;
}

if (kind == "attach" || attached is not { Attached: true, Session: { } session })
{
    Console.WriteLine(Encoding.UTF8.GetString(ApproverProtocol.Encode(attached)));
    return attached.Attached ? 0 : 1;
}

object request = kind switch
{
    "names" => new NamesRequest(List("expose")) { ClientLabel = label, Vault = vault, Session = session },
    "credential" => new CredentialRequest(Field("entry"), Field("field", "password"), Field("reason"))
    {
        Vault = vault, Session = session, Attachment = fields.GetValueOrDefault("attachment"), Exposure = List("expose"),
        ClientName = "approver-client", ClientVersion = CoreInfo.Version, ClientLabel = label,
    },
    "find" => new FindRequest(List("expose"), fields.GetValueOrDefault("text"), fields.GetValueOrDefault("host"), null, fields.GetValueOrDefault("related"))
    {
        ClientLabel = label, Vault = vault, Session = session, Project = fields.GetValueOrDefault("project"),
    },
    "env-profile" => new EnvRequest
    {
        Vault = vault, Session = session, Project = Field("project"), Profile = Field("profile", "dev"), Command = Words("command"),
        Directory = Field("directory", Environment.CurrentDirectory), Keys = List("keys"), Launch = fields.GetValueOrDefault("launch"),
    },
    "token-env" => new TokenEnvRequest
    {
        Vault = vault, Session = session, Token = Field("token"), Project = Field("project"), Profile = Field("profile", "dev"),
        Command = Words("command"), Directory = Field("directory", Environment.CurrentDirectory),
    },
    "run" => new RunRequest
    {
        Vault = vault, Session = session, Project = fields.GetValueOrDefault("project"), Profile = Field("profile"), Command = Words("command"),
        Directory = Field("directory", Environment.CurrentDirectory), Reason = Field("reason"), Exposure = List("expose"),
        ClientName = "approver-client", ClientVersion = CoreInfo.Version, ClientLabel = label,
    },
    "shell-load" or "shell-alive" => new ShellLoadRequest(Field("project"), Field("stage", "dev"), Field("directory", Environment.CurrentDirectory),
        ShellKinds.Parse(Field("shell", "bash")), int.Parse(Field("pid", "0"), System.Globalization.CultureInfo.InvariantCulture))
    {
        Vault = vault, Session = session, FileLines = [],
    },
    "save" => new SaveRequest
    {
        Vault = vault, Session = session, Item = Field("item"), Field = Field("field"), Project = Field("project"), Environment = Field("environment"),
        Key = Field("key"), Reason = Field("reason"), Exposure = List("expose"), ClientName = "approver-client", ClientVersion = CoreInfo.Version, ClientLabel = label,
    },
    "set" => new SetRequest
    {
        Items = [.. List("items").Select(static item => item.Split(':', 2)).Select(static pair => new SetItem(pair[0], pair.Length > 1 ? pair[1] : "password"))],
        Reason = Field("reason"), Exposure = List("expose"), ClientName = "approver-client", ClientVersion = CoreInfo.Version, ClientLabel = label,
        Vault = vault, Session = session,
    },
    "item_change" => new ItemChangeRequest
    {
        Entry = Field("entry"), Change = Field("change", "move_to_recycle_bin"), Expires = Field("expires"), Reason = Field("reason"), Exposure = List("expose"),
        ClientName = "approver-client", ClientVersion = CoreInfo.Version, ClientLabel = label, Vault = vault, Session = session,
    },
    "rules-change" => new RulesChangeRequest(Field("agent"), Enum.Parse<RulesChangeKind>(Field("change", "Set"), ignoreCase: true))
    {
        Target = Field("target"), Vault = vault, Session = session,
    },
    "lock" => new LockRequest { Vault = vault, Session = session },
    "edit" => new EditRequest(Field("action") switch
    {
        "add" => new AddItem(EntryName.Parse(Field("entry")), fields.GetValueOrDefault("username"), fields.GetValueOrDefault("url"), fields.GetValueOrDefault("notes"), Secret()),
        "set" => new SetPassword(EntryName.Parse(Field("entry")), Secret()),
        "remove" => new RemoveItem(Field("item")),
        "remove-field" => new RemoveField(Field("item"), Field("field")),
        "env-set" => new EnvSetKey(Field("project"), Field("environment", "dev"), Field("key"), Field("entry"), Secret()),
        "env-remove" => new EnvRemoveKey(Field("project"), Field("environment", "dev"), Field("key"), Field("entry")),
        var other => throw new ArgumentException($"{other} is not an edit this client sends (add, set, remove, remove-field, env-set, env-remove)"),
    }) { Vault = vault, Session = session },
    _ => throw new ArgumentException($"{kind} is not a request this client sends"),
};

try
{
    var reply = kind == "shell-alive"
        ? await client.ExchangeAsync(ApproverProtocol.Encode((ShellLoadRequest)request, alive: true), stop.Token)
        : await client.ExchangeAsync(request, stop.Token);
    if (reply is null)
    {
        Console.Error.WriteLine(HungUp);
        return 1;
    }

    Console.WriteLine(Encoding.UTF8.GetString(reply));
    return 0;
}
catch (OperationCanceledException)
{
    Console.Error.WriteLine("withdrawn");
    return 130;
}
