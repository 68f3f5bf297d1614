/*
 * Turns an edit request and its reply into read-only objects whose public properties are the wire
 * shape. Each property is computed from the wrapped object when it is read, and nothing is copied
 * at construction. EditRequestFrame spreads the single TerminalEdit over optional properties, each
 * non-null only for the edit types that carry it, so one object shape serves every action. A
 * stated secret is shown in plaintext only when it has no recipe, and a generated one is shown
 * only as its RecipeFrame shape. On the reply side, the withKeys flag given to EditReplyFrame
 * passes down through EditDoneFrame and decides whether per-entry key lists appear.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Editing;

namespace Qualelia.Core.Ipc;

/// <summary>
/// An edit request on the wire: the gate context, then one closed <c>action</c> and that
/// action's own fields.
/// </summary>
internal sealed class EditRequestFrame
{
    private readonly EditRequest _request;
    /// <summary>
    /// The edit is read from request.Edit once, and every type-matching property below switches on
    /// this stored reference.
    /// </summary>
    private readonly TerminalEdit _edit;

    public EditRequestFrame(EditRequest request)
    {
        _request = request;
        _edit = request.Edit;
        // V is 2 on every frame in these files, and Kind names the message; both are fixed when
        // the frame is built.
        V = ApproverProtocol.Version;
        Kind = "edit";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    public string? Action => ApproverProtocol.ActionWord(_edit.Action);
    /// <summary>
    /// Group and Title come through NameOf, so both are null for edits that carry no EntryName.
    /// </summary>
    public string? Group => NameOf(_edit)?.GroupPath;
    public string? Title => NameOf(_edit)?.Title;
    /// <summary>
    /// Item is set only for RemoveItem, RemoveField and TagItem, and every other edit gives null.
    /// </summary>
    public string? Item => _edit switch
    {
        RemoveItem r => r.Item,
        RemoveField r => r.Item,
        TagItem r => r.Item,
        _ => null,
    };
    public string? Field => (_edit as RemoveField)?.Field;
    public string? Username => (_edit as AddItem)?.Username;
    public string? Url => (_edit as AddItem)?.Url;
    public string? Notes => (_edit as AddItem)?.Notes;

    /// <summary>A stated value, in plaintext.</summary>
    public string? Value => SecretOf(_edit) is { Recipe: null, Text: { } text } ? text : null;

    /// <summary>A generated value, its shape only.</summary>
    public RecipeFrame? Generate => _edit switch
    {
        RotatePassword rotate => new RecipeFrame(rotate.Recipe),
        _ => SecretOf(_edit)?.Recipe is { } recipe ? new RecipeFrame(recipe) : null,
    };

    /// <summary>
    /// A field write whose Value is null is sent as an empty string, so each FieldFrame holds a
    /// non-null value. The Select is lazy, so the frames are rebuilt each time Fields is
    /// enumerated.
    /// </summary>
    public IEnumerable<FieldFrame>? Fields => _edit is SetFields set
        ? set.Fields.Select(write => new FieldFrame(write.Name, write.Value ?? string.Empty)) : null;
    /// <summary>
    /// Plain is null rather than false for every edit other than SetFields, so it is absent for
    /// those edits.
    /// </summary>
    public bool? Plain => (_edit as SetFields)?.Plain;

    /// <summary>
    /// Project and Environment are set for the same four edit types. Key drops EnvPullFile and
    /// TagItem, and Entry drops only TagItem.
    /// </summary>
    public string? Project => _edit switch
    {
        EnvSetKey r => r.Project,
        EnvRemoveKey r => r.Project,
        EnvPullFile r => r.Project,
        TagItem r => r.Project,
        _ => null,
    };
    public string? Environment => _edit switch
    {
        EnvSetKey r => r.Environment,
        EnvRemoveKey r => r.Environment,
        EnvPullFile r => r.Environment,
        TagItem r => r.Environment,
        _ => null,
    };
    public string? Key => _edit switch
    {
        EnvSetKey r => r.Key,
        EnvRemoveKey r => r.Key,
        _ => null,
    };
    public string? Entry => _edit switch
    {
        EnvSetKey r => r.Entry,
        EnvRemoveKey r => r.Entry,
        EnvPullFile r => r.Entry,
        _ => null,
    };
    /// <summary>
    /// Dotenv passes EnvPullFile's Text through unchanged and is null for every other edit.
    /// </summary>
    public string? Dotenv => (_edit as EnvPullFile)?.Text;

    /// <summary>The entry name the edit names; <c>null</c> for the other edits.</summary>
    private static EntryName? NameOf(TerminalEdit edit) => edit switch
    {
        AddItem r => r.Name,
        SetPassword r => r.Name,
        SetFields r => r.Name,
        RotatePassword r => r.Name,
        _ => null,
    };

    /// <summary>
    /// Gives the NewSecret for the three edit types that carry one, and both Value and Generate
    /// read it. RotatePassword has no NewSecret, so Generate matches it first and takes its Recipe
    /// directly.
    /// </summary>
    private static NewSecret? SecretOf(TerminalEdit edit) => edit switch
    {
        AddItem r => r.Password,
        SetPassword r => r.Password,
        EnvSetKey r => r.Value,
        _ => null,
    };
}

/// <summary>The generation shape, a length or words.</summary>
internal sealed class RecipeFrame
{
    private readonly SecretRecipe _recipe;

    public RecipeFrame(SecretRecipe recipe)
    {
        _recipe = recipe;
    }

    /// <summary>
    /// Any kind other than Words is reported as "characters". The properties below test the kind
    /// again, so only the matching kind's fields are non-null. For example, a Words recipe with
    /// count 4 and separator '-' gives Words 4, Separator "-", and null Length, Alphabet and
    /// NoLookalikes.
    /// </summary>
    public string Kind => _recipe.Kind == SecretRecipeKind.Words
        ? "words" : "characters";
    public int? Length => _recipe.Kind == SecretRecipeKind.Characters ? _recipe.Characters.Length : null;
    /// <summary>
    /// Alphabet goes out as the enum's underlying integer, not its name.
    /// </summary>
    public int? Alphabet => _recipe.Kind == SecretRecipeKind.Characters ? (int)_recipe.Characters.Alphabet : null;
    public bool? NoLookalikes => _recipe.Kind == SecretRecipeKind.Characters ? _recipe.Characters.ExcludeLookalikes : null;
    public int? Words => _recipe.Kind == SecretRecipeKind.Words ? _recipe.Words.WordCount : null;
    /// <summary>
    /// The single separator char is turned into a one-character string.
    /// </summary>
    public string? Separator => _recipe.Kind == SecretRecipeKind.Words
        ? new string(_recipe.Words.Separator, 1) : null;
}

/// <summary>
/// Holds the name and value of one SetFields write, with the value already made non-null by
/// EditRequestFrame.Fields.
/// </summary>
internal sealed class FieldFrame
{
    private readonly string _name;
    private readonly string _value;

    public FieldFrame(string name, string value)
    {
        _name = name;
        _value = value;
    }

    public string Name => _name;
    public string Value => _value;
}

internal sealed class EditReplyFrame
{
    private readonly EditReply _reply;
    private readonly bool _withKeys;

    public EditReplyFrame(EditReply reply, bool withKeys)
    {
        _reply = reply;
        _withKeys = withKeys;
        V = ApproverProtocol.Version;
        Kind = "edit";
    }

    public int V { get; }
    public string Kind { get; }
    /// <summary>
    /// Any decision other than Granted is sent as "denied".
    /// </summary>
    public string? Decision => _reply.Decision == AuditDecision.Granted
        ? "granted" : "denied";
    public int Method => (int)_reply.Method;
    public string? Reason => _reply.Reason;
    public bool Recorded => _reply.Recorded;
    public string? Refusal => _reply.Refusal is { } kind ? ApproverProtocol.RefusalWord(kind) : null;
    /// <summary>
    /// A new EditDoneFrame is built on each read and receives this frame's withKeys flag.
    /// </summary>
    public EditDoneFrame? Done => _reply.Done is { } done ? new EditDoneFrame(done, _withKeys) : null;
}

internal sealed class EditDoneFrame
{
    private readonly EditDone _done;
    private readonly bool _withKeys;

    public EditDoneFrame(EditDone done, bool withKeys)
    {
        _done = done;
        _withKeys = withKeys;
    }

    public string Action => ApproverProtocol.ActionWord(_done.Action);
    public int Outcome => (int)_done.Outcome;
    public string? Item => _done.Item;
    public IReadOnlyList<string>? Names => _done.Names;
    public NameFrame? Entry => _done.Entry is { } entry ? new NameFrame(entry) : null;
    public bool SharesPath => _done.SharesPath;
    public bool CreatesHome => _done.CreatesHome;

    /// <summary>
    /// Keys is null when withKeys is false or there are no key writes. Otherwise the writes are
    /// grouped by Entry, in order of first appearance, and each group becomes one KeysFrame. For
    /// example, writes for A/x, B/y and A/z, with the A entries equal, give A with x and z, then B
    /// with y.
    /// </summary>
    public IEnumerable<KeysFrame>? Keys => !_withKeys || _done.Keys.Count == 0 ? null
        : _done.Keys.GroupBy(key => key.Entry).Select(group =>
            new KeysFrame(group.Key, [.. group]));
}

internal sealed class NameFrame
{
    private readonly EntryName _name;

    public NameFrame(EntryName name)
    {
        _name = name;
    }

    public string Group => _name.GroupPath;
    public string Title => _name.Title;
}

/// <summary>
/// Sorts one entry's key writes into three name lists by EnvWriteChange. A write with any other
/// change value appears in none of the lists. Each list is filtered again every time it is
/// enumerated.
/// </summary>
internal sealed class KeysFrame
{
    private readonly EntryName _entry;
    private readonly IReadOnlyList<EnvKeyWrite> _keys;

    public KeysFrame(EntryName entry, IReadOnlyList<EnvKeyWrite> keys)
    {
        _entry = entry;
        _keys = keys;
    }

    public string Group => _entry.GroupPath;
    public string Title => _entry.Title;
    public IEnumerable<string> New => _keys.Where(key => key.Change == EnvWriteChange.New)
        .Select(key => key.Key);
    public IEnumerable<string> Updated => _keys.Where(key => key.Change == EnvWriteChange.Replaces)
        .Select(key => key.Key);
    public IEnumerable<string> Unchanged => _keys.Where(key => key.Change == EnvWriteChange.Unchanged)
        .Select(key => key.Key);
}
