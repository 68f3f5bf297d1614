/*
 * Puts the browser add-on's exchange with the approver on the wire as five request frames (pair,
 * check, list, release, show) and three replies. Every request repeats Vault and Session and adds
 * the caller's IdentificationKey, a Pairing and URLs as the step needs them, with Kind naming the
 * step and V fixed at 2. BrowserReplyFrame carries a Pairing value, and the check, list and
 * release requests each carry a Pairing too. A listing gives only names, uuids, logins and vaults,
 * and among these frames only BrowserLoginRow exposes a Password. Every property reads through to
 * the wrapped object when it is accessed.
 */
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>The browser-pairing request on the wire: who, and the caller's device key.</summary>
internal sealed class BrowserPairRequestFrame
{
    private readonly BrowserPairRequest _request;

    public BrowserPairRequestFrame(BrowserPairRequest request)
    {
        _request = request;
        V = ApproverProtocol.Version;
        // Kind alone does not tell request from reply for every step. The list request and list
        // reply are both "browser-list", and the release request and fill reply are both
        // "browser-release".
        Kind = "browser-pair";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    /// <summary>
    /// The pairing request sends only who is asking and the caller's key, and no Pairing value yet.
    /// </summary>
    public string? IdentificationKey => _request.IdentificationKey;
}

/// <summary>The hello check on the wire: the stored pairing and the caller's key.</summary>
internal sealed class BrowserCheckRequestFrame
{
    private readonly BrowserCheckRequest _request;

    public BrowserCheckRequestFrame(BrowserCheckRequest request)
    {
        _request = request;
        V = ApproverProtocol.Version;
        Kind = "browser-check";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    /// <summary>
    /// The check request adds the stored Pairing to the same identity fields the pairing request
    /// sends.
    /// </summary>
    public string? Pairing => _request.Pairing;
    public string? IdentificationKey => _request.IdentificationKey;
}

/// <summary>
/// The list request on the wire: the pairing, the key, the site URL and the form's submit URL.
/// </summary>
internal sealed class BrowserListRequestFrame
{
    private readonly BrowserListRequest _request;

    public BrowserListRequestFrame(BrowserListRequest request)
    {
        _request = request;
        V = ApproverProtocol.Version;
        Kind = "browser-list";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    public string? Pairing => _request.Pairing;
    public string? IdentificationKey => _request.IdentificationKey;
    /// <summary>
    /// The page URL and the form's submit URL are sent as two separate values, and either may be
    /// null.
    /// </summary>
    public string? Url => _request.Url;
    public string? SubmitUrl => _request.SubmitUrl;
}

/// <summary>
/// The release request on the wire: the list request's fields plus the chosen credential's uuid.
/// </summary>
internal sealed class BrowserReleaseRequestFrame
{
    private readonly BrowserReleaseRequest _request;

    public BrowserReleaseRequestFrame(BrowserReleaseRequest request)
    {
        _request = request;
        V = ApproverProtocol.Version;
        Kind = "browser-release";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    public string? Pairing => _request.Pairing;
    public string? IdentificationKey => _request.IdentificationKey;
    public string? Url => _request.Url;
    public string? SubmitUrl => _request.SubmitUrl;
    /// <summary>
    /// Uuid names the chosen credential, the same kind of value a BrowserLoginNameRow carries in a
    /// listing.
    /// </summary>
    public string? Uuid => _request.Uuid;
}

/// <summary>
/// The browser-show request on the wire: what to put in front of the user, for which vault and site.
/// </summary>
internal sealed class BrowserShowRequestFrame
{
    private readonly BrowserShowRequest _request;

    public BrowserShowRequestFrame(BrowserShowRequest request)
    {
        _request = request;
        V = ApproverProtocol.Version;
        Kind = "browser-show";
    }

    public int V { get; }
    public string Kind { get; }
    public string? Vault => _request.Vault;
    public string? Session => _request.Session;
    /// <summary>
    /// What goes out as the enum's integer, not its name.
    /// </summary>
    public int What => (int)_request.What;
    public string? VaultName => _request.VaultName;
    public string? Url => _request.Url;
}

/// <summary>
/// The browser reply on the wire: the outcome, the reason and the pairing.
/// </summary>
internal sealed class BrowserReplyFrame
{
    private readonly BrowserReply _reply;

    public BrowserReplyFrame(BrowserReply reply)
    {
        _reply = reply;
        V = ApproverProtocol.Version;
        Kind = "browser";
    }

    public int V { get; }
    public string Kind { get; }
    /// <summary>
    /// Outcome goes out as an integer. Pairing may be null, and it is sent as given.
    /// </summary>
    public int Outcome => (int)_reply.Outcome;
    public string? Reason => _reply.Reason;
    public string? Pairing => _reply.Pairing;
}

/// <summary>
/// The listing on the wire: the outcome and reason, the site, a warning, the matches and the
/// vaults that were locked.
/// </summary>
internal sealed class BrowserListReplyFrame
{
    private readonly BrowserListReply _reply;

    public BrowserListReplyFrame(BrowserListReply reply)
    {
        _reply = reply;
        V = ApproverProtocol.Version;
        Kind = "browser-list";
    }

    public int V { get; }
    public string Kind { get; }
    public int Outcome => (int)_reply.Outcome;
    public string? Reason => _reply.Reason;
    public string? Site => _reply.Site;
    public string? Warning => _reply.Warning;
    /// <summary>
    /// LockedVaults is passed through as given and may be null. Names wraps each match lazily and
    /// builds new rows on every enumeration.
    /// </summary>
    public IReadOnlyList<string>? LockedVaults => _reply.LockedVaults;

    public IEnumerable<BrowserLoginNameRow> Names =>
        _reply.Names.Select(name => new BrowserLoginNameRow(name));
}

/// <summary>One match on the wire: uuid, title, login and the vault it lives in.</summary>
internal sealed class BrowserLoginNameRow
{
    private readonly BrowserLoginName _name;

    public BrowserLoginNameRow(BrowserLoginName name)
    {
        _name = name;
    }

    /// <summary>
    /// Uuid is the only nullable field of a match; Title, Username and Vault are declared non-null.
    /// </summary>
    public string? Uuid => _name.Uuid;
    public string Title => _name.Title;
    public string Username => _name.Username;
    public string Vault => _name.Vault;
}

/// <summary>
/// The release reply on the wire: the outcome, the reason and the released logins.
/// </summary>
internal sealed class BrowserFillReplyFrame
{
    private readonly BrowserFillReply _reply;

    public BrowserFillReplyFrame(BrowserFillReply reply)
    {
        _reply = reply;
        V = ApproverProtocol.Version;
        Kind = "browser-release";
    }

    public int V { get; }
    public string Kind { get; }
    public int Outcome => (int)_reply.Outcome;
    public string? Reason => _reply.Reason;
    /// <summary>
    /// Logins wraps each released credential lazily, one BrowserLoginRow per BrowserLogin, on every
    /// enumeration.
    /// </summary>
    public IEnumerable<BrowserLoginRow> Logins =>
        _reply.Logins.Select(login => new BrowserLoginRow(login));
}

/// <summary>One released credential on the wire: login, password, name and uuid.</summary>
internal sealed class BrowserLoginRow
{
    private readonly BrowserLogin _login;

    public BrowserLoginRow(BrowserLogin login)
    {
        _login = login;
    }

    public string Login => _login.Login;
    /// <summary>
    /// The released password string goes out exactly as the wrapped login holds it.
    /// </summary>
    public string Password => _login.Password;
    public string Name => _login.Name;
    public string? Uuid => _login.Uuid;
}
