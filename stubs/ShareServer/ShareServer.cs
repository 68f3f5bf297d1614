/*
 * Stands in for qualelia's account and share-link service: the routes Core's AccountClient and
 * ShareClient call, served by HttpListener on 127.0.0.1, state in memory.
 * - Account sign-in is a plain stand-in: POST /v1/account/login "emails" a six-digit code and a
 *   qualelia://account/confirm link by writing them to <mail>/<address>.txt and to the log; the
 *   code (POST /v1/account/login/{id}/code, five tries) or the link (POST /v1/account/confirm)
 *   confirms, and polling (POST /v1/account/login/{id}/poll) then hands out a kpa_ token.
 *   GET /v1/account reads, DELETE /v1/account/token(s) signs out, DELETE /v1/account deletes.
 * - Share links are kept for real: POST /v1/shares (signed in) stores the ciphertext envelope and
 *   check value with a view limit and an expiry; GET /v1/shares/{id} tells its status (and, to
 *   its sender, who opened it when);
 *   POST /v1/shares/{id}/open spends a view and returns the envelope; DELETE /v1/shares/{id} (the
 *   sender only) revokes. A share past its expiry or out of views is gone (404).
 * The server never sees a link's key or passphrase: it only stores what it is handed.
 * - The update feed (when started with a feed folder): GET /updates/{path} serves the file of that
 *   path under the folder as it is (latest.json, v1.2.0/qualelia-app-1.2.0-linux-x64.AppImage and
 *   its .sha256), so QUALELIA_UPDATE_URL=http://127.0.0.1:N/updates/ points the app at it.
 * - Crash reports (when started with a crash folder): POST /v1/crash stores the JSON body as one
 *   file in that folder and answers 204, so QUALELIA_CRASH_URL=http://127.0.0.1:N sends there.
 */
using System.Buffers.Text;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Qualelia.Stubs.ShareServer;

public sealed class ShareServer : IDisposable
{
    private const int _largestEnvelope = 128 * 1024;
    private static readonly TimeSpan _signInLifetime = TimeSpan.FromMinutes(15);

    private sealed class Login
    {
        public required string Email, Poll, Code, Secret;
        public required DateTimeOffset Expires;
        public bool Confirmed;
        public int AttemptsLeft = 5;
    }

    private sealed record Account(string Id, string Email, DateTimeOffset Created);

    private sealed class Share
    {
        public required string Envelope, Check, Owner;
        public required bool Passphrase;
        public required int ViewsLeft;
        public required DateTimeOffset Expires;
        public List<(DateTimeOffset At, string? By)> Opens = [];
    }

    private readonly HttpListener _listener = new();
    private readonly string _mail;
    private readonly string? _feed;
    private readonly string? _crashes;
    private readonly TextWriter _log;
    private readonly object _gate = new();
    private readonly Dictionary<string, Login> _logins = [];
    private readonly Dictionary<string, Account> _accounts = [];        // by email
    private readonly Dictionary<string, string> _tokens = [];           // token → email
    private readonly Dictionary<string, Share> _shares = [];

    private ShareServer(int port, string mail, TextWriter log, string? feed, string? crashes)
    {
        Address = new Uri($"http://{IPAddress.Loopback}:{port}/");
        _mail = mail;
        _log = log;
        _feed = feed is null ? null : Path.GetFullPath(feed);
        _crashes = crashes;
        Directory.CreateDirectory(mail);
        if (crashes is not null)
            Directory.CreateDirectory(crashes);
        _listener.Prefixes.Add(Address.ToString());
    }

    /// <summary>Where the server listens, e.g. http://127.0.0.1:8787/.</summary>
    public Uri Address { get; }

    /// <summary>The file the sign-in mail to <paramref name="email"/> is written to.</summary>
    public string MailFile(string email) => Path.Combine(_mail, email + ".txt");

    /// <summary>The feed's address, for QUALELIA_UPDATE_URL.</summary>
    public Uri Feed => new(Address, "updates/");

    /// <summary>The crash reports received, oldest first.</summary>
    public IReadOnlyList<string> CrashReports() => _crashes is null ? []
        : [.. Directory.GetFiles(_crashes, "*.json").Order(StringComparer.Ordinal).Select(File.ReadAllText)];

    /// <param name="feed">The folder the update feed is served from; none when null.</param>
    /// <param name="crashes">The folder crash reports are stored in; none taken when null.</param>
    public static ShareServer Start(int port, string mail, TextWriter? log = null, string? feed = null, string? crashes = null)
    {
        var server = new ShareServer(port, mail, log ?? TextWriter.Null, feed, crashes);
        server._listener.Start();
        _ = Task.Run(server.ServeAsync);
        return server;
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        if (ServeFeed(request, response) || TakeCrash(request, response))
            return;
        (int Status, object? Body) reply;
        try
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            var text = reader.ReadToEnd();
            using var body = JsonDocument.Parse(text.Length == 0 ? "{}" : text);
            var bearer = request.Headers["Authorization"] is { } auth && auth.StartsWith("Bearer ", StringComparison.Ordinal) ? auth[7..] : null;
            var path = request.Url!.AbsolutePath.TrimEnd('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            lock (_gate)
            {
                reply = Route(request.HttpMethod, path, body.RootElement, bearer, DateTimeOffset.UtcNow);
            }
        }
        catch (JsonException)
        {
            reply = (400, new { error = "bad json" });
        }
        _log.WriteLine($"{request.HttpMethod} {request.Url!.AbsolutePath} -> {reply.Status}");
        response.StatusCode = reply.Status;
        if (reply.Body is not null)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(reply.Body);
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes);
        }
        response.Close();
    }

    private (int, object?) Route(string method, string[] path, JsonElement body, string? bearer, DateTimeOffset now)
    {
        string? Field(string name) => body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        var signedIn = bearer is not null && _tokens.TryGetValue(bearer, out var who) ? _accounts[who] : null;

        switch (method, path)
        {
            case ("POST", ["v1", "account", "login"]):
                return StartLogin(Field("email"), now);
            case ("POST", ["v1", "account", "login", var id, "poll"]):
                return Poll(id, Field("poll"), now);
            case ("POST", ["v1", "account", "login", var id, "code"]):
                return ConfirmCode(id, Field("poll"), Field("code"), now);
            case ("POST", ["v1", "account", "confirm"]):
                return Field("l") is { } l && _logins.TryGetValue(l, out var linked) && linked.Expires > now && linked.Secret == Field("c")
                    ? Confirm(linked) : (410, new { error = "expired" });
            case ("GET", ["v1", "account"]):
                return signedIn is null ? (401, new { error = "unauthorized" })
                    : (200, new { email = signedIn.Email, created_at = Time(signedIn.Created) });
            case ("DELETE", ["v1", "account", "token"]):
                return signedIn is null || !_tokens.Remove(bearer!) ? (401, new { error = "unauthorized" }) : (204, null);
            case ("DELETE", ["v1", "account", "tokens"] or ["v1", "account"]):
                if (signedIn is null)
                    return (401, new { error = "unauthorized" });
                foreach (var token in _tokens.Where(t => t.Value == signedIn.Email).Select(t => t.Key).ToList())
                    _tokens.Remove(token);
                if (path.Length == 2)
                {
                    _accounts.Remove(signedIn.Email);
                    foreach (var id in _shares.Where(s => s.Value.Owner == signedIn.Email).Select(s => s.Key).ToList())
                        _shares.Remove(id);
                }
                return (204, null);

            case ("POST", ["v1", "shares"]):
                return CreateShare(signedIn, body, now);
            case ("GET", ["v1", "shares", var id]):
                // Only the sender is told who opened it.
                return Live(id, now) is { } share
                    ? (200, new
                    {
                        views_left = share.ViewsLeft, expires_at = Time(share.Expires), check = share.Check, passphrase = share.Passphrase, shared_by = share.Owner,
                        opens = signedIn?.Email == share.Owner ? share.Opens.Select(open => new { at = Time(open.At), by = open.By }).ToArray() : [],
                    })
                    : (404, new { error = "gone" });
            case ("POST", ["v1", "shares", var id, "open"]):
                if (Live(id, now) is not { } opened)
                    return (404, new { error = "gone" });
                opened.Opens.Add((now, signedIn?.Email));
                if (--opened.ViewsLeft == 0)
                    _shares.Remove(id);
                _log.WriteLine($"share {id} opened by {signedIn?.Email ?? "someone not signed in"}; {opened.ViewsLeft} views left");
                return (200, new { envelope = opened.Envelope, shared_by = opened.Owner });
            case ("DELETE", ["v1", "shares", var id]):
                if (signedIn is null)
                    return (401, new { error = "unauthorized" });
                if (Live(id, now) is not { } revoked)
                    return (404, new { error = "gone" });
                if (revoked.Owner != signedIn.Email)
                    return (403, new { error = "not yours" });
                _shares.Remove(id);
                return (204, null);
        }
        return (404, new { error = "no such route" });
    }

    /// <summary>GET /updates/{path}: the file under the feed folder, as it is.</summary>
    private bool ServeFeed(HttpListenerRequest request, HttpListenerResponse response)
    {
        var path = request.Url!.AbsolutePath;
        if (_feed is null || request.HttpMethod != "GET" || !path.StartsWith("/updates/", StringComparison.Ordinal))
            return false;
        var file = Path.GetFullPath(Path.Combine(_feed, Uri.UnescapeDataString(path["/updates/".Length..])));
        var found = file.StartsWith(_feed + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file);
        _log.WriteLine($"GET {path} -> {(found ? 200 : 404)}");
        response.StatusCode = found ? 200 : 404;
        if (found)
        {
            var bytes = File.ReadAllBytes(file);
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes);
        }
        response.Close();
        return true;
    }

    /// <summary>POST /v1/crash: the report kept as one file, answered 204.</summary>
    private bool TakeCrash(HttpListenerRequest request, HttpListenerResponse response)
    {
        if (_crashes is null || request.HttpMethod != "POST" || request.Url!.AbsolutePath != "/v1/crash")
            return false;
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var text = reader.ReadToEnd();
        var name = $"{DateTimeOffset.UtcNow:yyyyMMddTHHmmssfff}-{Token(6)}.json";
        File.WriteAllText(Path.Combine(_crashes, name), text);
        _log.WriteLine($"POST /v1/crash -> 204 ({text.Length} characters kept as {name})");
        response.StatusCode = 204;
        response.Close();
        return true;
    }

    private (int, object?) StartLogin(string? email, DateTimeOffset now)
    {
        if (email is null || !email.Contains('@'))
            return (400, new { error = "give an email address" });
        var id = Token(16);
        var login = new Login
        {
            Email = email,
            Poll = Token(24),
            Code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6", CultureInfo.InvariantCulture),
            Secret = Token(24),
            Expires = now + _signInLifetime,
        };
        _logins[id] = login;
        var mail = $"to: {email}\ncode: {login.Code}\nlink: qualelia://account/confirm?l={id}&c={login.Secret}\n";
        File.WriteAllText(MailFile(email), mail);
        _log.Write("mail " + mail);
        return (202, new { id, poll = login.Poll, expires_at = Time(login.Expires) });
    }

    private (int, object?) Poll(string id, string? poll, DateTimeOffset now)
    {
        if (!_logins.TryGetValue(id, out var login) || login.Expires <= now)
            return (410, new { error = "expired" });
        if (login.Poll != poll)
            return (400, new { error = "wrong poll" });
        if (!login.Confirmed)
            return (202, null);
        _logins.Remove(id);
        if (!_accounts.TryGetValue(login.Email, out var account))
            _accounts[login.Email] = account = new Account(Guid.NewGuid().ToString(), login.Email, now);
        var token = "kpa_" + Token(32);
        _tokens[token] = login.Email;
        return (200, new { token, account = account.Id, email = login.Email });
    }

    private (int, object?) ConfirmCode(string id, string? poll, string? code, DateTimeOffset now)
    {
        if (!_logins.TryGetValue(id, out var login) || login.Expires <= now)
            return (410, new { error = "expired" });
        if (login.Poll != poll)
            return (400, new { error = "wrong poll" });
        if (login.Code == code)
            return Confirm(login);
        if (--login.AttemptsLeft == 0)
        {
            _logins.Remove(id);
            return (410, new { error = "expired" });
        }
        return (422, new { error = "wrong_code", attempts_left = login.AttemptsLeft });
    }

    private static (int, object?) Confirm(Login login)
    {
        login.Confirmed = true;
        return (204, null);
    }

    private (int, object?) CreateShare(Account? owner, JsonElement body, DateTimeOffset now)
    {
        if (owner is null)
            return (401, new { error = "unauthorized" });
        if (!body.TryGetProperty("envelope", out var envelope) || envelope.GetString() is not { } sealedText
            || !body.TryGetProperty("check", out var check) || check.GetString() is not { } checkText
            || !body.TryGetProperty("views", out var views) || !views.TryGetInt32(out var viewCount) || viewCount is < 1 or > 100
            || !body.TryGetProperty("ttl_seconds", out var ttl) || !ttl.TryGetInt64(out var seconds) || seconds is < 60 or > 30 * 86400)
            return (400, new { error = "bad share" });
        if (sealedText.Length > _largestEnvelope)
            return (413, new { error = "too large" });
        var id = Token(16);
        var share = new Share
        {
            Envelope = sealedText,
            Check = checkText,
            Owner = owner.Email,
            Passphrase = body.TryGetProperty("passphrase", out var pass) && pass.ValueKind == JsonValueKind.True,
            ViewsLeft = viewCount,
            Expires = now.AddSeconds(seconds),
        };
        _shares[id] = share;
        return (201, new { id, expires_at = Time(share.Expires), views = viewCount });
    }

    /// <summary>The share while it still opens; one past its expiry is dropped.</summary>
    private Share? Live(string id, DateTimeOffset now)
    {
        if (!_shares.TryGetValue(id, out var share))
            return null;
        if (share.Expires > now)
            return share;
        _shares.Remove(id);
        return null;
    }

    private static string Token(int bytes) => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(bytes));

    private static string Time(DateTimeOffset at) => at.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
}
