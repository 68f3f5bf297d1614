/*
 * The approver pipe's codec. Every message is one UTF-8 JSON object with "v": 2 and a "kind" word;
 * Encode turns a request or reply record into its frame's JSON, TryDecodeRequest reads a request
 * the listener serves, and TryDecode reads a reply a client waits for. Records with a frame class
 * go out through it; the few kinds without one (names, run request, lock request, browser lock)
 * go out as the record's own fields beside v and kind. Enums travel as numbers or, where a word is
 * named for them, as that word; decoding takes either.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;

namespace Qualelia.Core.Ipc;

/// <summary>Reads one frame into the message it carries.</summary>
public delegate bool FrameDecoder(byte[] frame, out object? message);

/// <summary>A withdraw: the client gives up its pending request.</summary>
public sealed record WithdrawRequest
{
    public static WithdrawRequest Instance { get; } = new();
}

/// <summary>The frames' codec, one kind word per frame.</summary>
public static class ApproverProtocol
{
    /// <summary>The protocol's version, carried as "v".</summary>
    public const int Version = 2;

    /// <summary>The longest reply a browser's native messaging host passes on.</summary>
    private const int BrowserLimit = 1024 * 1024;

    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) },
    };

    /// <summary>The frame for <paramref name="message"/>, a request or reply record.</summary>
    /// <remarks>
    /// A record goes out through the frame class named after it (<c>CredentialReply</c> through
    /// <c>CredentialReplyFrame</c>), found by name so that each kind's frame stays beside its records;
    /// the kinds without a frame class are framed here.
    /// </remarks>
    public static byte[] Encode(object message)
    {
        ArgumentNullException.ThrowIfNull(message);
        object frame = message switch
        {
            LockRequest request => new AttachedFrame("lock", request.Vault, request.Session),
            ShellLoadRequest request => new ShellRequestFrame("shell-load", request),
            WithdrawRequest => new WithdrawFrame(),
            NamesRequest request => Framed("names", request),
            NamesReply reply => Framed("names", new
            {
                reply.VaultUnlocked, reply.Reason, reply.Complete, reply.Session, reply.Recorded,
                Method = (int?)reply.Refusal, Names = NameRow.Of(reply.Names),
            }),
            RunRequest request => Framed("run", request),
            BrowserLockRequest request => Framed("browser-lock", request),
            _ => FrameOf(message),
        };
        return JsonSerializer.SerializeToUtf8Bytes(frame, frame.GetType(), Options);
    }

    /// <summary>The frame class <c>&lt;record&gt;Frame</c> around <paramref name="message"/>; a reply frame that can carry keys carries them.</summary>
    private static object FrameOf(object message)
    {
        var type = typeof(ApproverProtocol).Assembly.GetType(typeof(ApproverProtocol).Namespace + "." + message.GetType().Name + "Frame")
            ?? throw new ArgumentException($"{message.GetType().Name} is not a message the approver pipe carries", nameof(message));
        var constructor = type.GetConstructors().First(candidate => candidate.GetParameters() is [var first, ..] && first.ParameterType == message.GetType());
        return constructor.Invoke(constructor.GetParameters().Length == 1 ? [message] : [message, true]);
    }

    /// <summary>A shell request as <c>shell-load</c> or, when <paramref name="alive"/>, as <c>shell-alive</c>.</summary>
    public static byte[] Encode(ShellLoadRequest request, bool alive) =>
        JsonSerializer.SerializeToUtf8Bytes(new ShellRequestFrame(alive ? "shell-alive" : "shell-load", request), Options);

    /// <summary>Whether <paramref name="reply"/> fits through a browser's native messaging host.</summary>
    public static bool Fits(BrowserFillReply reply) => Encode(reply).Length <= BrowserLimit;

    public static string ActionWord(EditAction action) => JsonNamingPolicy.KebabCaseLower.ConvertName(action.ToString());

    public static string ChangeWord(RulesChangeKind change) => JsonNamingPolicy.KebabCaseLower.ConvertName(change.ToString());

    public static string? RefusalWord(EditRefusalKind kind) => JsonNamingPolicy.KebabCaseLower.ConvertName(kind.ToString());

    /// <summary>The kind word of a frame, or null when it is not one of this protocol's.</summary>
    public static string? KindOf(byte[] frame)
    {
        try
        {
            using var document = JsonDocument.Parse(frame);
            return Text(document.RootElement, "kind");
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Reads a frame of this protocol's version with <paramref name="read"/>; false for any other frame.</summary>
    private static bool TryRead(byte[] frame, out object? message, Func<JsonElement, object?> read)
    {
        message = null;
        try
        {
            using var document = JsonDocument.Parse(frame);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object || Number(root, "v") != Version)
            {
                return false;
            }

            message = read(root);
            return message is not null;
        }
        catch (Exception exception) when (exception is JsonException or InvalidOperationException or NotSupportedException)
        {
            message = null;
            return false;
        }
    }

    /// <summary>Reads a request frame into its record; false for a frame that is not a request this protocol names.</summary>
    public static bool TryDecodeRequest(byte[] frame, out object? message) => TryRead(frame, out message, root =>
            Text(root, "kind") switch
            {
                "attach" => new AttachRequest(Text(root, "vault") ?? string.Empty)
                {
                    Client = Text(root, "clientName") is null && Text(root, "clientLabel") is null && Text(root, "clientFolder") is null
                        ? null
                        : new AttachClient(Text(root, "clientName"), Text(root, "clientVersion"), Text(root, "clientLabel"), Text(root, "clientFolder")),
                    Exposure = Strings(root, "exposure"),
                    Browser = Text(root, "browser"),
                },
                "credential" => root.Deserialize<CredentialRequest>(Options)! with { ClientName = Text(root, "client") },
                "names" => root.Deserialize<NamesRequest>(Options),
                "find" => new FindRequest(Strings(root, "exposure") ?? [], Text(root, "text"), Text(root, "host"), Number(root, "itemKind") is { } kind ? (ItemKind)kind : null, Text(root, "relatedTo"))
                {
                    ClientLabel = Text(root, "clientLabel") ?? string.Empty, Vault = Text(root, "vault") ?? string.Empty,
                    Session = Text(root, "session") ?? string.Empty, Project = Text(root, "project"),
                },
                "env-profile" => root.Deserialize<EnvRequest>(Options),
                "token-env" => root.Deserialize<TokenEnvRequest>(Options),
                "run" => root.Deserialize<RunRequest>(Options),
                "lock" => root.Deserialize<LockRequest>(Options),
                "withdraw" => WithdrawRequest.Instance,
                "shell-load" or "shell-alive" => new ShellLoadRequest(
                    Text(root, "project") ?? string.Empty,
                    Text(root, "stage") ?? string.Empty,
                    Text(root, "directory") ?? string.Empty,
                    ShellKinds.Parse(Text(root, "shell") ?? string.Empty),
                    Number(root, "shellPid") ?? 0)
                {
                    Vault = Text(root, "vault") ?? string.Empty,
                    Session = Text(root, "session") ?? string.Empty,
                    ShellStart = root.TryGetProperty("shellStart", out var start) && start.ValueKind == JsonValueKind.Number && start.TryGetInt64(out var ticks) ? ticks : null,
                    FileLines = Strings(root, "fileLines") ?? [],
                },
                "rules-change" => new RulesChangeRequest(
                    Text(root, "agent") ?? string.Empty,
                    Enum.GetValues<RulesChangeKind>().First(kind => ChangeWord(kind) == Text(root, "change")))
                {
                    Target = Text(root, "target") ?? string.Empty,
                    Vault = Text(root, "vault") ?? string.Empty,
                    Session = Text(root, "session") ?? string.Empty,
                },
                "save" => root.Deserialize<SaveRequest>(Options)! with { ClientName = Text(root, "client") ?? string.Empty },
                "set" => root.Deserialize<SetRequest>(Options)! with { ClientName = Text(root, "client") ?? "unknown" },
                "item_change" => root.Deserialize<ItemChangeRequest>(Options)! with { ClientName = Text(root, "client") },
                "browser-pair" => root.Deserialize<BrowserPairRequest>(Options),
                "browser-check" => root.Deserialize<BrowserCheckRequest>(Options),
                "browser-list" => root.Deserialize<BrowserListRequest>(Options),
                "browser-release" => root.Deserialize<BrowserReleaseRequest>(Options),
                "browser-show" => root.Deserialize<BrowserShowRequest>(Options),
                "browser-lock" => root.Deserialize<BrowserLockRequest>(Options),
                "edit" => EditOf(root),
                _ => null,
            });

    /// <summary>Reads a reply frame into its record; false for a frame that is not a reply this protocol names.</summary>
    public static bool TryDecode(byte[] frame, out object? message) => TryRead(frame, out message, root =>
            Text(root, "kind") switch
            {
                "attach" => new AttachReply(Text(root, "session"), Method(root), Text(root, "reason") ?? string.Empty)
                {
                    OwnerVersion = Text(root, "ownerVersion"),
                    DatabaseHash = Text(root, "databaseHash"),
                },
                "credential" => new CredentialReply(Decision(root), (AuditMethod)(Number(root, "method") ?? 0), Text(root, "reason"))
                {
                    CodeSeconds = Number(root, "codeSeconds") ?? 0,
                    Entry = Text(root, "entry") ?? string.Empty,
                    Session = Text(root, "session"),
                    Recorded = Flag(root, "recorded"),
                    Value = Text(root, "value"),
                },
                "env" => new EnvReply(Resolved(root), Text(root, "reason") ?? string.Empty) { Refusal = Method(root) },
                "run" => new RunReply(Resolved(root), (AuditMethod)(Number(root, "method") ?? 0), Text(root, "reason") ?? string.Empty)
                {
                    Entries = Strings(root, "entries") ?? [],
                    Session = Text(root, "session"),
                    Recorded = Flag(root, "recorded"),
                },
                "lock" => new LockReply(Flag(root, "locked"), Text(root, "reason") ?? string.Empty),
                "shell-alive" => new ShellAliveReply(Flag(root, "alive"), Text(root, "reason") ?? string.Empty),
                "rules-change" => new RulesChangeReply(Flag(root, "changed"), Text(root, "reason") ?? string.Empty) { Recorded = Flag(root, "recorded") },
                "save" => new SaveReply(Decision(root), (AuditMethod)(Number(root, "method") ?? 0), Text(root, "reason") ?? string.Empty),
                "set" => root.Deserialize<SetReply>(Options),
                "item_change" => new ItemChangeReply(Decision(root), (AuditMethod)(Number(root, "method") ?? 0), Text(root, "reason") ?? string.Empty),
                "edit" => new EditReply(Decision(root), (AuditMethod)(Number(root, "method") ?? 0), Text(root, "reason") ?? string.Empty) { Recorded = Flag(root, "recorded") },
                "browser" => root.Deserialize<BrowserReply>(Options),
                "browser-list" => root.Deserialize<BrowserListReply>(Options),
                "browser-release" => root.Deserialize<BrowserFillReply>(Options),
                _ => null,
            });

    /// <summary>The message in <paramref name="frame"/>, read by <paramref name="decode"/>; it converts to the record the caller awaits, or null.</summary>
    public static DecodedFrame Decoded(byte[]? frame, FrameDecoder decode) =>
        new(frame is not null && decode(frame, out var message) ? message : null);

    private static JsonObject Framed(string kind, object body)
    {
        var node = JsonSerializer.SerializeToNode(body, body.GetType(), Options)!.AsObject();
        var framed = new JsonObject { ["v"] = Version, ["kind"] = kind };
        foreach (var (name, value) in node.ToList())
        {
            node.Remove(name);
            framed[name] = value;
        }

        return framed;
    }

    /// <summary>An edit request as <see cref="EditRequestFrame"/> spreads it: the action word and that action's own fields; null for an action word this protocol does not name.</summary>
    private static EditRequest? EditOf(JsonElement root)
    {
        var word = Text(root, "action");
        if (Enum.GetValues<EditAction>().Where(action => ActionWord(action) == word).Select(static action => (EditAction?)action).FirstOrDefault() is not { } action)
        {
            return null;
        }

        string Said(string name) => Text(root, name) ?? string.Empty;
        var name = new EntryName(Said("group"), Said("title"));
        SecretRecipe? recipe = root.TryGetProperty("generate", out var generate) && generate.ValueKind == JsonValueKind.Object ? RecipeOf(generate) : null;
        var secret = Text(root, "value") is { } value ? NewSecret.Of(value) : recipe is { } drawn ? NewSecret.Generated(drawn) : null;
        TerminalEdit edit = action switch
        {
            EditAction.Add => new AddItem(name, Said("username"), Said("url"), Said("notes"), secret),
            EditAction.Set => new SetPassword(name, secret),
            EditAction.SetFields => new SetFields(name, [.. Rows(root, "fields").Select(row => new FieldWrite(Text(row, "name") ?? string.Empty, Text(row, "value"), Flag(root, "plain") ? false : null))]),
            EditAction.Remove => new RemoveItem(Said("item")),
            EditAction.Rotate => new RotatePassword(name, recipe ?? SecretRecipe.Default),
            EditAction.RemoveField => new RemoveField(Said("item"), Said("field")),
            EditAction.EnvSet => new EnvSetKey(Said("project"), Said("environment"), Said("key"), Said("entry"), secret),
            EditAction.EnvRemove => new EnvRemoveKey(Said("project"), Said("environment"), Said("key"), Said("entry")),
            EditAction.EnvPull => new EnvPullFile(Said("project"), Said("environment"), Said("entry"), Said("dotenv")),
            _ => new TagItem(Said("project"), Said("environment"), Said("item"), action == EditAction.EnvTag),
        };
        return new EditRequest(edit) { Vault = Text(root, "vault"), Session = Text(root, "session") };
    }

    /// <summary>The recipe <see cref="RecipeFrame"/> sends: words and their separator, or a length, an alphabet and whether lookalikes are left out.</summary>
    private static SecretRecipe RecipeOf(JsonElement generate) => Text(generate, "kind") == "words"
        ? SecretRecipe.For(PassphraseRecipe.Default with
        {
            WordCount = Number(generate, "words") ?? PassphraseRecipe.Default.WordCount,
            Separator = Text(generate, "separator") is { Length: > 0 } separator ? separator[0] : PassphraseRecipe.Default.Separator,
        })
        : SecretRecipe.For(PasswordRecipe.Default with
        {
            Length = Number(generate, "length") ?? PasswordRecipe.Default.Length,
            Alphabet = (PasswordAlphabet)(Number(generate, "alphabet") ?? (int)PasswordRecipe.Default.Alphabet),
            ExcludeLookalikes = Flag(generate, "noLookalikes"),
        });

    private static EnvResolved Resolved(JsonElement root) =>
        new(Text(root, "project") ?? string.Empty, Text(root, "profile"), (EnvOutcome)(Number(root, "outcome") ?? (int)EnvOutcome.Unreadable))
        {
            Problems = Rows(root, "problems").Select(row => new EnvProblem(Text(row, "key") ?? string.Empty, Text(row, "reason") ?? string.Empty)).ToList(),
            Variables = Rows(root, "variables").Select(row => new EnvVariable(Text(row, "key") ?? string.Empty, Text(row, "value") ?? string.Empty)).ToList(),
            Fills = Rows(root, "fills").Select(row => new EnvVariable(Text(row, "key") ?? string.Empty, Text(row, "value") ?? string.Empty)).ToList(),
            Refusal = Text(root, "reason") ?? string.Empty,
        };

    private static AuditDecision Decision(JsonElement root) =>
        string.Equals(Text(root, "decision"), "granted", StringComparison.Ordinal) ? AuditDecision.Granted : AuditDecision.Denied;

    private static AuditMethod? Method(JsonElement root) => Number(root, "method") is { } method ? (AuditMethod)method : null;

    private static string? Text(JsonElement parent, string name) =>
        parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static int? Number(JsonElement parent, string name) =>
        parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number) ? number : null;

    private static bool Flag(JsonElement parent, string name) =>
        parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.True;

    private static IReadOnlyList<string>? Strings(JsonElement parent, string name) =>
        parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Array
            ? value.EnumerateArray().Select(static item => item.GetString() ?? string.Empty).ToList()
            : null;

    private static IEnumerable<JsonElement> Rows(JsonElement parent, string name) =>
        parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Array ? value.EnumerateArray().ToList() : [];
}

/// <summary>A decoded message, converted to the record the caller awaits; null when it is another one or none.</summary>
public readonly struct DecodedFrame(object? message)
{
    public object? Message { get; } = message;

    public static implicit operator AttachReply?(DecodedFrame frame) => frame.Message as AttachReply;
    public static implicit operator CredentialReply?(DecodedFrame frame) => frame.Message as CredentialReply;
    public static implicit operator EnvReply?(DecodedFrame frame) => frame.Message as EnvReply;
    public static implicit operator RunReply?(DecodedFrame frame) => frame.Message as RunReply;
    public static implicit operator LockReply?(DecodedFrame frame) => frame.Message as LockReply;
    public static implicit operator ShellAliveReply?(DecodedFrame frame) => frame.Message as ShellAliveReply;
    public static implicit operator BrowserReply?(DecodedFrame frame) => frame.Message as BrowserReply;
    public static implicit operator BrowserListReply?(DecodedFrame frame) => frame.Message as BrowserListReply;
    public static implicit operator BrowserFillReply?(DecodedFrame frame) => frame.Message as BrowserFillReply;
}
