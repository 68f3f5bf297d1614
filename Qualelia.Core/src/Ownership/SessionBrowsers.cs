/*
 * Answers one vault session's browser-extension requests, together with the other vault sessions
 * that share the same OwnerPairings. Pairing asks a person through the ApprovalGate, one request
 * at a time, and then saves the pairing into every unlocked vault through Sealing and this
 * session's Save. Checking, listing and filling first Prove the pairing against every unlocked
 * vault through Vouching. Listing and filling both run Match over each serving vault, this one
 * first, so a fill spends exactly what the list offered. Every decision goes to the
 * RequestRecorder, and the lifetime is re-checked after each wait, so nothing is saved or filled
 * once the vault is locked.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Qualelia.Core.Agents;
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Browser;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>
/// The browser requests one vault's session serves: pairing a browser extension, proving
/// its pairing, and listing and filling the logins a page may be offered.
/// </summary>
public sealed class SessionBrowsers : IBrowserRequests
{
  /// <summary>
  /// Supplies the file path behind VaultName and the key written into every audit record.
  /// </summary>
  private readonly VaultIdentity _vault;
  /// <summary>
  /// Guards every request: its IsLive, Waiting token and TryCommitAfter decide whether work that
  /// began may still finish.
  /// </summary>
  private readonly SessionLifetime _lifetime;
  private readonly ApprovalGate _gate;
  /// <summary>
  /// Yields the open vault for the lifetime, or null while it is locked. It is called again on
  /// every request and is never cached, so a lock between requests is always seen.
  /// </summary>
  private readonly Func<SessionLifetime, Vault?> _unlockedFor;
  /// <summary>
  /// Runs an edit against the open vault and saves it. Only Save calls it.
  /// </summary>
  private readonly Func<SessionLifetime, Func<Vault, bool>, AgentSave> _write;
  private readonly RequestRecorder _recorder;
  /// <summary>
  /// Shared by every session on the same pairings: the pairings file, the one-prompt-at-a-time
  /// turn, last-use times and the registry that Serving reads.
  /// </summary>
  private readonly OwnerPairings _pairings;
  private readonly TimeProvider _clock;
  /// <summary>
  /// Optional sink for one-line notes of what happened; when it is null, nothing is narrated.
  /// </summary>
  private readonly Action<string>? _narrate;

  /// <summary>The most entry names one reply's <c>names</c> may carry; further ones are left
  /// out.</summary>
  public const int MaximumNames = 50;

  /// <summary>
  /// Registering through pairings.Serve with lifetime.Ended is what makes this session appear in
  /// other sessions' Serving lists until its lifetime ends.
  /// </summary>
  internal SessionBrowsers(
      VaultIdentity vault,
      SessionLifetime lifetime,
      ApprovalGate gate,
      Func<SessionLifetime, Vault?> unlockedFor,
      Func<SessionLifetime, Func<Vault, bool>, AgentSave> write,
      Func<AuditLog> audit,
      OwnerPairings pairings,
      TimeProvider clock,
      Action<string>? narrate)
  {
    _vault = vault;
    _lifetime = lifetime;
    _gate = gate;
    _unlockedFor = unlockedFor;
    _write = write;
    _recorder = new RequestRecorder(audit);
    _pairings = pairings;
    _clock = clock;
    _narrate = narrate;
    pairings.Serve(this, lifetime.Ended);
  }

  /// <summary>
  /// Only the file name without its extension is shown beside login names, so a vault at
  /// /data/work.vault is labelled "work".
  /// </summary>
  private string VaultName => Path.GetFileNameWithoutExtension(_vault.Path);

  /// <summary>Fired once a pairing has been removed, with the id of the removed pairing.</summary>
  public event EventHandler<string>? Removed;

  /// <summary>The pairings the open vaults hold, each with when it was last used; empty while
  /// the vault is locked (<c>VaultException</c>) or once the session is closed
  /// (<c>ObjectDisposedException</c>).</summary>
  public IReadOnlyList<PairingRow> List()
  {
    // A locked vault, a VaultException or a closed session all give an empty list rather than an
    // error, so callers never need to handle those cases.
    try
    {
      Vault? vault = _unlockedFor(_lifetime);
      // The pairings are read across every unlocked vault (Vouching), and each one is paired with
      // the last-use time held in memory by _pairings.
      return vault is null
          ? []
          : new List<PairingRow>(_pairings.File.List(Vouching(vault)).Select(
              pairing => new PairingRow(pairing, _pairings.LastUse(pairing.Id))));
    }
    catch (Exception e) when (e is VaultException or ObjectDisposedException)
    {
      return [];
    }
  }

  /// <summary>Drops a pairing from every vault that holds it.</summary>
  public PairingRemoval Remove(string id)
  {
    ArgumentNullException.ThrowIfNull(id);
    // The session must be live and its vault unlocked; either failure gives the same "locked"
    // answer without recording anything.
    if (!_lifetime.IsLive || _unlockedFor(_lifetime) is not { } vault)
    {
      return new PairingRemoval(false, "the vault is locked");
    }
    // Sealing lets TryRemove write the removal into every unlocked vault that shares the pairings.
    // On failure, its refusal text is returned as it stands and nothing is recorded.
    if (!_pairings.File.TryRemove(Sealing(vault), id, out BrowserPairing? removed, out string refusal))
    {
      return new PairingRemoval(false, refusal);
    }
    // The remaining steps run only after the file removal succeeded: forgetting the last-use time,
    // recording, narrating, firing Removed and then Change. The null-forgiving operator on removed
    // relies on TryRemove filling it whenever it returns true.
    _pairings.Forget(id);
    Record(removed!.Identity, id, BrowserAct.Remove, AuditDecision.Granted, AuditMethod.Removed,
        "the person removed the pairing in qualelia");
    _narrate?.Invoke("removed the pairing " + id);
    Removed?.Invoke(this, id);
    _pairings.Change();
    return new PairingRemoval(true, string.Empty);
  }

  /// <summary>
  /// The hash of the pairings' home id, as <see cref="HashOf"/> makes it; <c>null</c> while
  /// the vault is locked or no home id exists.
  /// </summary>
  public string? DatabaseHash()
  {
    // Null when the vault is locked or the pairings file has no home id; otherwise the same hash
    // that HashOf publishes.
    return _unlockedFor(_lifetime) is not null
        && _pairings.File.HomeId() is { } home ? HashOf(home) : null;
  }

  /// <summary>The published form of a home id: the SHA-256 of its prefixed UTF-8 text, in
  /// lower-case hex.</summary>
  public static string HashOf(string home)
  {
    ArgumentNullException.ThrowIfNull(home);
    // SHA-256 gives 32 bytes, so the result is always 64 lower-case hex characters. The fixed
    // prefix keeps this value distinct from a plain hash of the same home id.
    return Convert.ToHexStringLower(SHA256.HashData(
        Encoding.UTF8.GetBytes("qualelia\n" + home)));
  }

  public async ValueTask<BrowserReply> PairAsync(
      BrowserPairRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(request);
    ArgumentNullException.ThrowIfNull(browser);
    // The waiting token is taken before anything else, so a withdrawal or lock that happens at any
    // later point, including during the prompt, can be detected afterwards.
    CancellationToken waiting = _lifetime.Waiting;
    if (_unlockedFor(_lifetime) is not { } opening)
    {
      return new BrowserReply(BrowserOutcome.Locked, "the vault is locked");
    }
    // No prompt is shown unless the audit log opens, so no pairing is ever granted that could not
    // be recorded.
    if (!_recorder.Opens)
    {
      return new BrowserReply(BrowserOutcome.Refused, "the audit log could not be opened");
    }
    // The confirmation code is derived from the extension's key. A key that yields no code is
    // refused and recorded without a pairing name.
    if (PairingCode.Of(request.IdentificationKey) is not { } code)
    {
      Record(browser, null, BrowserAct.Pair, AuditDecision.Denied, AuditMethod.InvalidRequest,
          "the extension's key is not a public key");
      return new BrowserReply(BrowserOutcome.Refused, "the extension's key is not a public key");
    }
    // Only one pairing prompt may run at a time. A positive waitFor means a recent refusal is
    // still holding new requests back, and its seconds are rounded up, so 12.3 seconds reads as
    // 13. A zero waitFor means another prompt is open.
    if (!_pairings.TryTakeTurn(_clock.GetUtcNow(), out TimeSpan waitFor))
    {
      return new BrowserReply(BrowserOutcome.Refused, waitFor > TimeSpan.Zero
          ? "a request to pair was refused or went unanswered a moment ago; connect again in "
              + ApprovalLimits.Describe((int)Math.Ceiling(waitFor.TotalSeconds))
          : "qualelia is already asking about another browser's pairing; answer it, then connect again");
    }
    // The turn taken above is released in finally on every path, including exceptions and
    // cancellation; without that, every later pairing would be refused as busy.
    try
    {
    return await PairGuardedAsync(request, browser, connectionId, code, waiting, opening, cancellationToken)
        .ConfigureAwait(false);
    }
    finally
    {
      _pairings.EndTurn();
    }
  }

  private async ValueTask<BrowserReply> PairGuardedAsync(
      BrowserPairRequest request, BrowserIdentity browser, string connectionId, string code,
      CancellationToken waiting, Vault vault, CancellationToken cancellationToken)
  {
    List<string> taken;
    try
    {
      // The ids of all existing pairings across the unlocked vaults; they keep the suggested name
      // unique, and the prompt receives them as the names already taken.
      taken = new List<string>(_pairings.File.List(Vouching(vault)).Select(pairing => pairing.Id));
    }
    catch (ObjectDisposedException)
    {
      return new BrowserReply(BrowserOutcome.Locked, "the vault is locked");
    }
    // The person compares the code shown here with the one the extension displays and may edit the
    // suggested name.
    var prompt = new PairingPrompt
    {
      Identity = browser,
      Code = code,
      SuggestedName = PairingNames.Suggested(browser, Environment.MachineName, taken),
      TakenNames = taken,
    };
    // This await can last as long as the prompt is open, which is why the lifetime is checked
    // again below.
    PairingAnswer answer = await _gate.AskAsync(prompt, cancellationToken).ConfigureAwait(false);
    // The vault may have been locked or withdrawn while the prompt was open: never save over
    // it. The reason first; the generic one only when the session has ended.
    if (!_lifetime.IsLive || waiting.IsCancellationRequested)
    {
      string denied = _lifetime.IsLive
          ? _lifetime.WithdrawnBecause + " before the pairing was saved"
          : "the vault was locked before the pairing was saved";
      Record(browser, null, BrowserAct.Pair, AuditDecision.Denied,
          _lifetime.IsLive ? AuditMethod.Withdrawn : AuditMethod.VaultLocked, denied);
      return new BrowserReply(_lifetime.IsLive ? BrowserOutcome.Withdrawn : BrowserOutcome.Locked, denied);
    }
    // Only ApprovedOnce together with a name proceeds. Denied and TimedOut also start the refusal
    // back-off through Refused, while Busy, Cancelled and any other answer are refused without
    // delaying the next attempt.
    if (answer.Answer != ApprovalAnswer.ApprovedOnce || answer.Name is not { } name)
    {
      if (answer.Answer is ApprovalAnswer.Denied or ApprovalAnswer.TimedOut)
      {
        _pairings.Refused(_clock.GetUtcNow());
      }
      string refuse = answer.Answer switch
      {
        ApprovalAnswer.Denied => "a person refused to pair this browser",
        ApprovalAnswer.TimedOut => "nobody answered inside the window",
        ApprovalAnswer.Busy => "another prompt is waiting for an answer; connect again once it is answered",
        ApprovalAnswer.Cancelled => "the request was withdrawn before anybody answered",
        _ => "the confirmation could not be shown, so nobody was asked",
      };
      Record(browser, null, BrowserAct.Pair, AuditDecision.Denied, answer.Answer.ToAuditMethod(), refuse);
      _narrate?.Invoke("did not pair " + browser.Described + ": " + refuse);
      return new BrowserReply(BrowserOutcome.Refused, refuse);
    }
    // Re-check the vault after the person's answer: it may have been locked while the
    // prompt was displayed.
    if (_lifetime.TryCommitAfter(waiting) is false || _unlockedFor(_lifetime) is not { } committed)
    {
      Record(browser, name, BrowserAct.Pair, AuditDecision.Denied, AuditMethod.VaultLocked,
          "the vault was locked before the pairing was saved");
      return new BrowserReply(BrowserOutcome.Locked, "the vault was locked before the pairing was saved");
    }

    // The pairing is saved in every unlocked vault at once.
    DateTimeOffset now = _clock.GetUtcNow();
    // A failure here comes after the person approved, so it is recorded as Failed together with
    // the file's own reason.
    if (_pairings.File.TryAdd(Sealing(committed), name, browser,
        request.IdentificationKey, now, out string failure) is false)
    {
      string what = "a person allowed it, and then: " + failure;
      Record(browser, name, BrowserAct.Pair, AuditDecision.Denied, AuditMethod.Failed, what);
      return new BrowserReply(BrowserOutcome.Refused, what);
    }
    // The pairing's name is also its id: Used and the reply's Pairing both take the name.
    _pairings.Paired();
    _pairings.Used(name, now);
    Record(browser, name, BrowserAct.Pair, AuditDecision.Granted, AuditMethod.Prompt,
        "a person allowed it, and this computer holds the pairing");
    _narrate?.Invoke("paired " + browser.Described + " as " + name);
    _pairings.Change();
    return new BrowserReply(BrowserOutcome.Done, string.Empty) { Pairing = name };
  }

  /// <summary>
  /// Prove records any denial itself, so only a successful proof needs handling here.
  /// </summary>
  public ValueTask<BrowserReply> CheckAsync(
      BrowserCheckRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(request);
    ArgumentNullException.ThrowIfNull(browser);
    (BrowserPairing? pairing, BrowserOutcome outcome, string reason) = Prove(
        request.Pairing, request.IdentificationKey, browser);
    // A pairing another vault had saved is carried into this vault's file too.
    if (pairing is not null)
    {
      Adopt(pairing);
    }
    // On success, the reply echoes the pairing id the extension sent.
    return ValueTask.FromResult(pairing is null
        ? new BrowserReply(outcome, reason)
        : new BrowserReply(BrowserOutcome.Done, string.Empty) { Pairing = request.Pairing });
  }

  public ValueTask<BrowserListReply> ListAsync(
      BrowserListRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(request);
    ArgumentNullException.ThrowIfNull(browser);
    return ValueTask.FromResult(List(request, browser));
  }

  /// <summary>
  /// The checks run in a fixed order, each cheaper than the next: vault locked, audit log
  /// unavailable, pairing unproven, page unusable.
  /// </summary>
  private BrowserListReply List(BrowserListRequest request, BrowserIdentity browser)
  {
    if (_unlockedFor(_lifetime) is null)
    {
      return new BrowserListReply(BrowserOutcome.Locked, "the vault is locked");
    }
    if (!_recorder.Opens)
    {
      return new BrowserListReply(BrowserOutcome.Refused, "the audit log could not be opened");
    }
    (BrowserPairing? pairing, BrowserOutcome outcome, string reason) =
        Prove(request.Pairing, request.IdentificationKey, browser);
    if (pairing is null)
    {
      return new BrowserListReply(outcome, reason);
    }
    // The locked vaults sharing these pairings, read once so every reply below carries the
    // same list.
    IReadOnlyList<string> locked = _pairings.Locked();
    // A page that LoginLookup cannot read is answered Done with no names, not refused, and the
    // locked-vault list is still included.
    if (!LoginLookup.TryRead(request.Url, request.SubmitUrl, httpAuthentication: false, out LoginLookup? lookup, out LookupRefusal refusal))
    {
      // A page qualelia fills no login on is answered with no names.
      return new BrowserListReply(BrowserOutcome.Done, string.Empty) { LockedVaults = locked };
    }
    // The sessions serving this page, this vault first. Each vault re-checks its own
    // lifetime inside Names, so a session that just closed or locked contributes nothing.
    List<SessionBrowsers> serving = Serving();
    // Vault labels appear only when more than one vault is involved. One serving vault and no
    // locked ones gives 1, so names are unlabelled. One serving vault and one locked vault gives
    // 2, so each name carries its vault's file name.
    var named = serving.Count + locked.Count > 1;
    // Names are taken in serving order up to MaximumNames. With three vaults of 30 matches each,
    // the reply holds all 30 from this vault and 20 from the next.
    IReadOnlyList<BrowserLoginName> names = serving.SelectMany(
        vault => vault.Names(lookup!, named)).Take(MaximumNames).ToList();
    var reply = new BrowserListReply(BrowserOutcome.Done, string.Empty)
    {
      Site = lookup!.Page.Host,
      Names = names,
      LockedVaults = locked,
      Warning = Warning(lookup),
    };
    // An empty list is returned without an audit line; only a list that exposed names is recorded.
    if (names.Count == 0)
    {
      return reply;
    }
    string origin = lookup.Page.ToString();
    // The record states that names were listed but no password, and it is tied to this session's
    // lifetime and vault key.
    AuditRecord what = RequestRecords.Browser(browser, pairing.Id, BrowserAct.List,
        AuditDecision.Granted, AuditMethod.Exposure, "listed " + names.Count + " login(s) by name, no password, on " + origin,
        _lifetime.Id, _vault.Key);
    return _recorder.Recorded(reply, what);
  }

  /// <summary>Fills one login the page's list offered, from the first serving vault that
  /// holds it.</summary>
  public ValueTask<BrowserFillReply> ReleaseAsync(
      BrowserReleaseRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(request);
    ArgumentNullException.ThrowIfNull(browser);
    return ValueTask.FromResult(Release(request, browser));
  }

  private BrowserFillReply Release(BrowserReleaseRequest request, BrowserIdentity browser)
  {
    if (_unlockedFor(_lifetime) is null)
    {
      return new BrowserFillReply(BrowserOutcome.Locked, "the vault is locked");
    }
    if (!_recorder.Opens)
    {
      return new BrowserFillReply(BrowserOutcome.Refused, "the audit log could not be opened");
    }
    (BrowserPairing? pairing, BrowserOutcome outcome, string reason) =
        Prove(request.Pairing, request.IdentificationKey, browser);
    if (pairing is null)
    {
      return new BrowserFillReply(outcome, reason);
    }
    if (!LoginLookup.TryRead(request.Url, request.SubmitUrl, httpAuthentication: false, out LoginLookup? lookup, out _))
    {
      return new BrowserFillReply(BrowserOutcome.Refused, "qualelia fills no login on this page");
    }
    // The first serving vault, this one first, that holds the item answers for it.
    foreach (SessionBrowsers vault in Serving())
    {
      // Each vault's waiting token is read before that vault matches its items, so a lock that
      // happens during the read is caught by TryCommitAfter in ReleaseOwn.
      CancellationToken waiting = vault._lifetime.Waiting;
      // The first vault whose match holds the uuid answers, even when that item was refused there,
      // so a later vault never fills an item an earlier one blocked.
      if (vault.Holds(lookup!, request.Uuid, out var read))
      {
        return vault.ReleaseOwn(lookup!, read, request, pairing, browser, waiting);
      }
    }
    // Recorded as OutOfScope against this session's audit key, because no serving vault matched
    // the uuid.
    return Refuse(browser, pairing.Id, AuditMethod.OutOfScope,
        "no open vault holds that login for this page", lookup!.Page.ToString(), BrowserOutcome.Refused);
  }

  /// <inheritdoc cref="IBrowserRequests.ShowAsync"/>
  public ValueTask<BrowserReply> ShowAsync(
      BrowserShowRequest request, BrowserIdentity browser, string connectionId, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(request);
    // Hosts without a window set no Show callback, and such requests are refused.
    if (_pairings.Show is not { } show)
    {
      return ValueTask.FromResult(new BrowserReply(BrowserOutcome.Refused, "this qualelia has no window to show"));
    }
    // The password list needs no vault name; the other views rely on request.VaultName being
    // present. Only NewLogin passes the page from which the new login is started.
    show(request.What,
        request.What == BrowserShow.Passwords ? string.Empty : request.VaultName!,
        request.What == BrowserShow.NewLogin ? NewLoginPage.Of(request.Url) : NewLoginPage.None);
    return ValueTask.FromResult(new BrowserReply(BrowserOutcome.Done, string.Empty));
  }

  /// <summary>What the page should be warned about while it is filling this form, or nothing:
  /// a form that sends to another site first, then a connection that is not secure, then a
  /// host anyone on the network can answer to.</summary>
  private static string Warning(LoginLookup lookup)
  {
    // Only the first warning that applies is returned: a foreign form target, then plain HTTP,
    // then a single-label host.
    if (lookup.OtherSiteForm is { } elsewhere)
    {
      return "This form sends what you fill to " + elsewhere.Host + ", another site.";
    }
    if (lookup.Page.Scheme == Uri.UriSchemeHttp)
    {
      return "This page's connection is not secure.";
    }
    return lookup.Page.IsSingleLabel
        ? "Anyone on this network can answer to " + lookup.Page.Host + "."
        : string.Empty;
  }

  /// <summary>This vault and every other live vault built on the same pairings, this one
  /// first.</summary>
  private List<SessionBrowsers> Serving()
  {
    // This session comes first even if its own lifetime has ended; other sessions are added only
    // while they are live.
    var serving = new List<SessionBrowsers> { this };
    serving.AddRange(_pairings.Serving().Where(other =>
        !ReferenceEquals(other, this) && other._lifetime.IsLive));
    return serving;
  }

  /// <summary>The display names of this vault's items that match the page, never a value;
  /// nothing once the session has ended or the vault could not be matched.</summary>
  private IReadOnlyList<BrowserLoginName> Names(LoginLookup lookup, bool named)
  {
    // Any reason from Match, such as locked, unreadable or changed, gives no names from this vault
    // without failing the whole list.
    if (!_lifetime.IsLive || Match(lookup, out var read) is not null)
    {
      return [];
    }
    string vault = named ? VaultName : string.Empty;
    // Titles and usernames pass through Sanitized before reaching the page; the uuid is kept as it
    // is, so a later release can find the same item.
    return new List<BrowserLoginName>(read.Items.Select(item => new BrowserLoginName(
        item.Name.Uuid, Sanitized(item.Name.Title), Sanitized(item.Username)) { Vault = vault }));
  }

  /// <summary>Whether this vault offers <paramref name="uuid"/> to the page at all — by the same
  /// pass that lists them — and what that pass read, so a release spends what the list accepted.</summary>
  private bool Holds(LoginLookup lookup, string uuid, out (IReadOnlyList<BrowserItem> Items,
      IReadOnlyList<RefusedMatch> Refused) read)
  {
    // Refused matches count too, so that ReleaseOwn can record the specific reason the item was
    // blocked instead of reporting it as out of scope.
    read = ([], []);
    return _lifetime.IsLive && Match(lookup, out read) is null
        && (read.Items.Any(item => IsItem(item, uuid)) || read.Refused.Any(refused => IsItem(refused.Item, uuid)));
  }

  private BrowserFillReply ReleaseOwn(LoginLookup lookup,
      (IReadOnlyList<BrowserItem> Items, IReadOnlyList<RefusedMatch> Refused) read,
      BrowserReleaseRequest request, BrowserPairing pairing, BrowserIdentity browser, CancellationToken waiting)
  {
    string origin = lookup.Page.ToString();
    // An item that is not among the accepted matches is refused: as Blocked with its match's
    // reason if it was refused there, otherwise as OutOfScope.
    if (read.Items.FirstOrDefault(candidate => IsItem(candidate, request.Uuid)) is not { } item)
    {
      return read.Refused.FirstOrDefault(refused => IsItem(refused.Item, request.Uuid)) is { } blocked
          ? Refuse(browser, pairing.Id, AuditMethod.Blocked, blocked.Reason, origin, item: blocked.Item.Name)
          : Refuse(browser, pairing.Id, AuditMethod.OutOfScope, "the item does not match this page", origin);
    }
    if (_unlockedFor(_lifetime) is not { } vault)
    {
      return new BrowserFillReply(BrowserOutcome.Locked, "the vault is locked");
    }
    // The login is read again from the vault by uuid. Any outcome other than Read, or a null
    // login, is refused as VaultChanged.
    if (vault.ReadSavedLogin(item.Name.Uuid, out SavedLogin? saved) is not SavedRead.Current || saved is null)
    {
      return Refuse(browser, pairing.Id, AuditMethod.VaultChanged,
          "the item could not be read as the vault's file holds it", origin, item: item.Name);
    }
    string? username = saved.Username.Value;
    string? password = saved.Password.Value;
    // If the username is missing, the message names the username; otherwise it names the password.
    // The reason is the username's refusal when it has one, falling back to the password's.
    if (username is null || password is null)
    {
      string what = "its " + (saved.Username.Value is null ? "username" : "password") + " "
          + (saved.Username.Refusal ?? saved.Password.Refusal);
      return Refuse(browser, pairing.Id, AuditMethod.Unfillable, what, origin, item: item.Name);
    }
    var answer = new BrowserFillReply(BrowserOutcome.Done, string.Empty)
    {
      Logins = [new BrowserLogin(username, password, saved.Entry.Title, item.Name.Uuid)],
    };
    // Checked before the commit, so a login too large for one reply is refused before
    // anything is committed
    if (ApproverProtocol.Fits(answer) is false)
    {
      return Refuse(browser, pairing.Id, AuditMethod.Undeliverable, "the login would not fit one reply", origin, item: item.Name);
    }
    // The vault may have been locked while the login was read
    if (_lifetime.TryCommitAfter(waiting) is false)
    {
      return Refuse(browser, pairing.Id, AuditMethod.VaultLocked, "the vault was locked before the login was filled",
          origin, BrowserOutcome.Locked, item.Name);
    }
    // The last-use time is updated only after the commit check passed, so refused fills never
    // count as use.
    _pairings.Used(pairing.Id, _clock.GetUtcNow());
    _narrate?.Invoke("filled a login on " + origin + " for " + pairing.Id);
    // The granted record goes through the recorder together with the answer that carries the
    // password.
    return _recorder.Recorded(answer, new AuditRecord[]
    {
      FillLine(browser, pairing.Id, item.Name, origin, AuditDecision.Granted, AuditMethod.Picked,
          "the person picked it in the page's list"),
    });
  }

  private static bool IsItem(BrowserItem item, string uuid)
  {
    // Uuids compare ordinally and ignore case, so "AB12" matches "ab12".
    return string.Equals(item.Name.Uuid, uuid, StringComparison.OrdinalIgnoreCase);
  }

  private static string Sanitized(string text)
  {
    // Empty text stays empty; anything else goes through the sanitizer with a limit of 128.
    return text.Length != 0 ? EntryNameSanitizer.Sanitize(text, EntryNameSanitizer.MaximumLength).Text : string.Empty;
  }

  /// <summary>
  /// Matches this vault's saved items against the page (<see cref="LoginCandidates"/>).
  /// <c>null</c> when the items were read and matched; otherwise the audit method and
  /// reason why they were not.
  /// </summary>
  private (AuditMethod Method, string Reason)? Match(LoginLookup lookup,
      out (IReadOnlyList<BrowserItem> Items, IReadOnlyList<RefusedMatch> Refused) read)
  {
    // read starts empty, so callers see no items whenever a reason is returned.
    read = ([], []);
    try
    {
      if (_unlockedFor(_lifetime) is not { } vault)
      {
        return (AuditMethod.VaultLocked, "the vault is locked");
      }
      // Only a Current read is matched against the page. Unreadable is recorded as Failed, and
      // every other outcome is treated as a vault that differs from its file.
      switch (vault.ReadSavedBrowserItems(out IReadOnlyList<BrowserItem> items))
      {
        case SavedRead.Current:
          read = LoginCandidates.Of(lookup, items, _clock.GetUtcNow());
          return null;
        case SavedRead.Unreadable:
          return (AuditMethod.Failed, "the vault's file could not be read to compare");
        default:
          return (AuditMethod.VaultChanged,
              "the vault differs from its file, so no login is filled until qualelia saves, merges or reloads it");
      }
    }
    catch (ObjectDisposedException)
    {
      return (AuditMethod.VaultLocked, "the vault is locked");
    }
  }

  /// <summary>
  /// Proves a pairing against those of every open vault; <c>pairing</c> is the record that
  /// vouched, or <c>null</c> with the outcome and reason of the refusal.
  /// </summary>
  private (BrowserPairing? Pairing, BrowserOutcome Outcome, string Reason) Prove(
      string id, string identificationKey, BrowserIdentity browser)
  {
    PairingCheck check;
    BrowserPairing? pairing;
    AuditMethod method;
    string reason;
    try
    {
      if (_unlockedFor(_lifetime) is not { } vault)
      {
        return (null, BrowserOutcome.Locked, "the vault is locked");
      }
      // Verify checks the id, browser and key against every unlocked vault and sets pairing only
      // for the record that vouched.
      check = _pairings.File.Verify(Vouching(vault), id, browser, identificationKey, out pairing);
    }
    catch (ObjectDisposedException)
    {
      return (null, BrowserOutcome.Locked, "the vault is locked");
    }
    if (pairing is not null)
    {
      // A successful proof updates the last-use time, so List shows it.
      _pairings.Used(id, _clock.GetUtcNow());
      return (pairing, BrowserOutcome.Done, string.Empty);
    }
    BrowserOutcome outcome;
    // A pairings file that cannot be read answers Withdrawn; any other failure is NotPaired and
    // answers Refused. Both are recorded as a Check.
    if (check is PairingCheck.Unreadable)
    {
      method = AuditMethod.Failed;
      reason = "this computer's pairings could not be read";
      outcome = BrowserOutcome.Withdrawn;
    }
    else
    {
      method = AuditMethod.NotPaired;
      reason = "no open vault vouches for a pairing of that name for this browser and key";
      outcome = BrowserOutcome.Refused;
    }
    Record(browser, id, BrowserAct.Check, AuditDecision.Denied, method, reason);
    return (null, outcome, reason);
  }

  /// <summary>
  /// Copies a pairing into the open vaults that do not all vouch for it yet. Best effort:
  /// a failure never takes back the proven pairing.
  /// </summary>
  private void Adopt(BrowserPairing pairing)
  {
    // Only ObjectDisposedException is absorbed; a vault closed meanwhile leaves the proof
    // standing.
    try
    {
      if (_unlockedFor(_lifetime) is { } vault && !_pairings.File.AllVouch(Vouching(vault), pairing))
      {
        _pairings.File.TryAdopt(Sealing(vault), out _);
      }
    }
    catch (ObjectDisposedException)
    {
    }
  }

  /// <summary>Every unlocked vault sharing these pairings, this one first.</summary>
  private List<Vault> Vouching(Vault vault)
  {
    // The given vault leads, and other unlocked vaults follow, with this vault appearing once.
    var all = new List<Vault> { vault };
    all.AddRange(_pairings.Unlocked()
        .Select(other => other.Vault)
        .Where(other => !ReferenceEquals(other, vault)));
    return all;
  }

  /// <summary>
  /// Every unlocked vault sharing these pairings with the save that writes it, this one
  /// first with this session's own <see cref="Save"/>.
  /// </summary>
  private List<PairingVault> Sealing(Vault vault)
  {
    // This vault is written through this session's Save, which can take back a failed edit; other
    // vaults keep their own save.
    var all = new List<PairingVault> { new(vault, Save) };
    all.AddRange(_pairings.Unlocked().Where(other => !ReferenceEquals(other.Vault, vault)));
    return all;
  }

  /// <summary>
  /// The callback records the opened vault and a checkpoint before running the edit. If the save
  /// does not hold, TakeBack restores that checkpoint. If the callback never ran, both stay null
  /// and nothing is restored.
  /// </summary>
  private AgentSave Save(Func<Vault, bool> edit)
  {
    Vault? written = null;
    VaultCheckpoint? checkpoint = null;
    AgentSave outcome = _write(_lifetime, open =>
    {
      written = open;
      checkpoint = open.Checkpoint();
      return edit(open);
    });
    if (!outcome.Holds)
    {
      TakeBack(written, checkpoint);
    }
    return outcome;
  }

  /// <summary>The audit line of a fill request: the page it acted on, and this session's own
  /// database.</summary>
  private AuditRecord FillLine(BrowserIdentity browser, string pairing, EntryName? item,
      string origin, AuditDecision decision, AuditMethod method, string reason)
  {
    // Fill records carry the page's origin and the item alongside the session's lifetime id and
    // vault key.
    return RequestRecords.BrowserFill(browser, pairing, item, origin, decision, method, reason,
        _lifetime.Id, _vault.Key);
  }

  private BrowserFillReply Refuse(BrowserIdentity browser, string pairing, AuditMethod method,
      string reason, string origin,
      BrowserOutcome outcome = BrowserOutcome.Refused, EntryName? item = null)
  {
    // Every refused fill writes one Denied line before the reply is built.
    _recorder.Recorded(FillLine(browser, pairing, item, origin, AuditDecision.Denied, method, reason));
    return new BrowserFillReply(outcome, reason);
  }

  private void Record(BrowserIdentity browser, string? pairing, BrowserAct act,
      AuditDecision decision, AuditMethod method, string reason)
  {
    _recorder.Recorded(RequestRecords.Browser(browser, pairing, act, decision, method, reason,
        _lifetime.Id, _vault.Key));
  }

  /// <summary>
  /// Restores a vault to the checkpoint taken before an edit whose save did not hold; a
  /// vault closed meanwhile is left alone.
  /// </summary>
  private static void TakeBack(Vault? vault, VaultCheckpoint? checkpoint)
  {
    // Missing either the vault or the checkpoint means no edit ran, so there is nothing to
    // restore.
    if (vault is null || checkpoint is null)
    {
      return;
    }
    try
    {
      vault.Restore(checkpoint);
    }
    catch (ObjectDisposedException)
    {
    }
  }
}
