/*
 * Talks to the account endpoints of the sharing service. Each public method builds one request,
 * sends it through ShareClient with this client's handler and Timeout, and turns the status and
 * body into a ShareFailure, plus a typed result where there is one. A sign-in runs in order:
 * LoginAsync starts it and returns a LoginStarted with the id, the poll secret, an optional code
 * and a local expiry. PollAsync is then asked with that LoginStarted until it stops answering
 * Waiting, while ConfirmLinkAsync or ConfirmCodeAsync settle the sign-in from the link or the
 * short code. The token that polling yields is the bearer proof for ReadAsync, SignOutAsync and
 * DeleteAsync. A transport failure reported by ShareClient always wins over the status, and any
 * status outside a method's own cases goes through Map.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Qualelia.Core.Sharing;
using static Qualelia.Core.Sharing.ShareClient;

namespace Qualelia.Core.Account;

/// <summary>The client every account call from this program to qualelia.com goes through: signing in,
/// confirming, reading, signing out of or deleting the account.</summary>
/// <remarks>It exists beside <see cref="ShareClient"/> rather than inside it, and builds and sends
/// everything through <see cref="ShareClient.NewRequest"/> and <see cref="ShareClient.SendAsync"/>,
/// against the same endpoint sharing uses.</remarks>
public sealed class AccountClient
{
    /// <summary>The longest a started sign-in is taken to stay open, whatever expiry the server
    /// named for it.</summary>
    public static readonly TimeSpan LongestLink = TimeSpan.FromMinutes(30);

    /// <summary>What a rate-limited sign-in start reads as when the server's general request limiter
    /// was not the one that answered.</summary>
    public const string TooManySignInEmails = "too many sign-in emails were asked for; try again later";

    /// <summary>
    /// The words for a rate-limited sign-in start when the body carries the general limiter's error
    /// rather than a sign-in-specific one.
    /// </summary>
    public const string TooManyRequests = "too many requests; try again in a minute";

    /// <summary>The error the server's general request limiter answers with.</summary>
    private const string _limiterError = "too many requests";

    /// <summary>The error the server names for a wrong sign-in code: the 422 of
    /// <c>POST /v1/account/login/{id}/code</c>, whose body may also carry
    /// <c>attempts_left</c>.</summary>
    internal const string WrongCodeError = "wrong_code";

    /// <summary>qualelia.com over HTTPS: the same address sharing uses.</summary>
    public static Uri Endpoint => ShareEndpoint.Default;

    /// <param name="handler">The handler every exchange goes through, e.g. <see cref="ShareClient.CreateTransport"/>.</param>
    public AccountClient(HttpMessageHandler handler) => _handler = handler ?? throw new ArgumentNullException(nameof(handler));

    /// <summary>How long one exchange is allowed to take in all, connection and answer
    /// together.</summary>
    internal TimeSpan Timeout { get; init; } = ShareClient.Timeout;

    /// <summary>Starts signing in: asks qualelia.com to send a sign-in to the given address.</summary>
    /// <param name="email">The full address to sign in as.</param>
    /// <returns>Exactly one of: the started sign-in, or the failure and the words for it.</returns>
    public async Task<(LoginStarted? Login, ShareFailure Failure, string Message)> LoginAsync(string email, DateTimeOffset now, CancellationToken ct)
    {
        // A null address throws, but its shape is not checked here; a malformed one is left to the
        // server, whose 400 becomes Refused with the server's own text.
        ArgumentNullException.ThrowIfNull(email);
        using var request = Json(HttpMethod.Post, "/v1/account/login", json =>
        {
            json.WriteString("email", email);
        });

        // ExchangeAsync is used here rather than SendAsync because the expiry below needs the
        // server's reported time.
        var exchange = await ExchangeAsync(request, ct).ConfigureAwait(false);
        var (status, body, failure) = (exchange.Status, exchange.Body, exchange.Failure);
        if (failure != ShareFailure.None)
            return (null, failure, Describe(failure));
        // Only 202 counts as a started sign-in; even a 200 goes through Map and so reads as
        // Protocol.
        if (status != HttpStatusCode.Accepted)
        {
            var mapped = Map(status);
            var message = mapped switch
            {
                ShareFailure.Refused => Refusal(body),
                ShareFailure.RateLimited => IsError(body, _limiterError) ? TooManyRequests : TooManySignInEmails,
                _ => Describe(mapped),
            };
            return (null, mapped, message);
        }

        // Stays empty when the answer has no "code" property, so a LoginStarted without a code
        // carries an empty Code.
        var code = string.Empty;
        // Any missing or misshaped field fails the whole answer as Protocol. A "code" property
        // that is present but not six ASCII digits fails it as well, while an absent one is
        // allowed.
        if (!TryRead(body, out var answer) || !TryString(answer, "id", out var id) || !IsId(id)
            || !TryString(answer, "poll", out var poll) || !IsId(poll)
            || (answer.TryGetProperty("code", out _) && (!TryString(answer, "code", out code) || !IsCode(code)))
            || !TryTime(answer, "expires_at", out var expires))
        {
            return (null, ShareFailure.Protocol, Describe(ShareFailure.Protocol));
        }

        // The time left is measured against the server's own clock when it sent one, so a skewed
        // local clock does not move the expiry. For example, server time 12:00 and expires_at
        // 12:10 give ten minutes, which are then added to the local now.
        var until = expires - (exchange.ServerTime ?? now);
        // Clamped into zero to LongestLink: an expiry 45 minutes out becomes 30, and one already
        // past becomes zero, so the sign-in expires at now.
        until = until < TimeSpan.Zero ? TimeSpan.Zero : until > LongestLink ? LongestLink : until;
        return (new LoginStarted(id, poll, code, now + until), ShareFailure.None, string.Empty);
    }

    /// <summary>Asks once whether a started sign-in went through yet.</summary>
    /// <remarks>A <c>Gone</c> here is just <see cref="LoginPoll.Expired"/>, with nothing written
    /// or revoked.</remarks>
    public async Task<LoginPollAnswer> PollAsync(LoginStarted login, DateTimeOffset now, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(login);
        // The id is put into the request path, so one without the shape of an id is answered as
        // Refused without sending anything.
        if (!IsId(login.Id))
        {
            return new LoginPollAnswer(LoginPoll.Failed, null, ShareFailure.Refused, null, false);
        }

        using var request = Json(HttpMethod.Post, "/v1/account/login/" + login.Id + "/poll", json =>
        {
            json.WriteString("poll", login.Poll);
        });
        var exchange = await ExchangeAsync(request, ct).ConfigureAwait(false);
        var (status, body, failure) = (exchange.Status, exchange.Body, exchange.Failure);
        // Of the transport failures, only Network is marked as worth asking again.
        if (failure != ShareFailure.None)
            return new LoginPollAnswer(LoginPoll.Failed, null, failure, null, failure == ShareFailure.Network);

        switch (status)
        {
            case HttpStatusCode.Accepted:
                return new LoginPollAnswer(LoginPoll.Waiting, null, ShareFailure.None, null, false);
            case HttpStatusCode.Gone:
                return new LoginPollAnswer(LoginPoll.Expired, null, ShareFailure.None, null, false);
            case HttpStatusCode.OK:
                {
                    // A 200 must carry a token that AccountStore accepts, an account that parses
                    // as a GUID and an address AccountStore accepts; failing any check reads as
                    // Protocol, not as signed in.
                    if (!TryRead(body, out var success)
                        || !TryString(success, "token", out var token) || !AccountStore.IsToken(token)
                        || !TryString(success, "account", out var account) || !Guid.TryParse(account, out _)
                        || !TryString(success, "email", out var email) || !AccountStore.IsEmail(email))
                    {
                        return new LoginPollAnswer(LoginPoll.Failed, null, ShareFailure.Protocol, null, false);
                    }

                    // The signed-in time is the caller's now, not any time the server sent.
                    return new LoginPollAnswer(
                        LoginPoll.SignedIn,
                        new SignedInAccount(account, email, token, now),
                        ShareFailure.None,
                        null,
                        false);
                }
            case HttpStatusCode.TooManyRequests:
            case HttpStatusCode.InternalServerError:
            case HttpStatusCode.BadGateway:
            case HttpStatusCode.ServiceUnavailable:
            case HttpStatusCode.GatewayTimeout:
                {
                    // Worth asking again; the server's wait hint is handed on.
                    return new LoginPollAnswer(
                        LoginPoll.Failed,
                        null,
                        status == HttpStatusCode.TooManyRequests ? ShareFailure.RateLimited : ShareFailure.Unavailable,
                        exchange.RetryAfter,
                        true);
                }
            default:
                // Other statuses go through Map and are final, for example 401 to AccountRequired,
                // 400 to Refused and 404 to Unavailable.
                return new LoginPollAnswer(LoginPoll.Failed, null, Map(status), null, false);
        }
    }

    /// <summary>Settles an emailed link: <c>POST /v1/account/confirm</c> with the id and the secret
    /// the link carried.</summary>
    /// <remarks>A link whose id or secret does not have the shape of one is taken as expired
    /// without asking the server.</remarks>
    public async Task<(SignInConfirm Confirmation, ShareFailure Failure)> ConfirmLinkAsync(string id, string secret, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(secret);
        // A failed shape check returns Expired with no failure, so the caller sees the same result
        // as a 410 from the server.
        if (!IsId(id) || !IsId(secret))
            return (SignInConfirm.Expired, ShareFailure.None);

        using var request = Json(HttpMethod.Post, "/v1/account/confirm", json =>
        {
            json.WriteString("l", id);
            json.WriteString("c", secret);
        });
        // The body and the dropped flag are not needed, because the status alone decides the
        // result.
        var (status, _, failure, _) = await SendAsync(request, ct).ConfigureAwait(false);
        if (failure != ShareFailure.None)
            return (SignInConfirm.Failed, failure);
        return status switch
        {
            HttpStatusCode.OK or HttpStatusCode.NoContent => (SignInConfirm.Confirmed, ShareFailure.None),
            HttpStatusCode.Gone => (SignInConfirm.Expired, ShareFailure.None),
            _ => (SignInConfirm.Failed, Map(status)),
        };
    }

    /// <summary>Settles a started sign-in with the short code that was sent for it, carrying its
    /// <see cref="LoginStarted.Poll"/> beside the code.</summary>
    /// <remarks>
    /// <list type="bullet">
    ///   <item><description><b>200/204</b>: the code was right; <see cref="SignInConfirm.Confirmed"/>.</description></item>
    ///   <item><description><b>422 <c>wrong_code</c></b>: <see cref="SignInConfirm.WrongCode"/>, with how many
    ///   attempts are left when the server said so.</description></item>
    ///   <item><description><b>410</b>: the sign-in is no longer open; <see cref="SignInConfirm.Expired"/>.</description></item>
    /// </list>
    /// </remarks>
    public async Task<(SignInConfirm Confirmation, ShareFailure Failure, int? AttemptsLeft)> ConfirmCodeAsync(LoginStarted login, string code, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(login);
        ArgumentNullException.ThrowIfNull(code);
        // As in PollAsync, the id goes into the path, so a misshaped one is refused locally.
        if (!IsId(login.Id))
            return (SignInConfirm.Failed, ShareFailure.Refused, null);

        using var request = Json(HttpMethod.Post, "/v1/account/login/" + login.Id + "/code", json =>
        {
            json.WriteString("poll", login.Poll);
            json.WriteString("code", code);
        });
        // The code is sent as given; its six-digit shape is only checked on the code that
        // LoginAsync reads.
        var (status, body, failure, _) = await SendAsync(request, ct).ConfigureAwait(false);
        if (failure != ShareFailure.None)
            return (SignInConfirm.Failed, failure, null);
        switch (status)
        {
            case HttpStatusCode.OK or HttpStatusCode.NoContent:
                return (SignInConfirm.Confirmed, ShareFailure.None, null);
            case HttpStatusCode.Gone:
                return (SignInConfirm.Expired, ShareFailure.None, null);
            // A 422 whose body does not carry wrong_code falls through to default, where Map reads
            // it as Protocol.
            case HttpStatusCode.UnprocessableEntity when IsError(body, WrongCodeError):
                // Set only when attempts_left is an integer of zero or more; a missing, negative
                // or non-integer value leaves it null.
                int? left = TryRead(body, out var answer)
                    && answer.TryGetProperty("attempts_left", out var value) && value.TryGetInt32(out var n) && n >= 0
                    ? n : null;
                return (SignInConfirm.WrongCode, ShareFailure.None, left);
            default:
                return (SignInConfirm.Failed, Map(status), null);
        }
    }

    /// <summary>Reads which address the account is signed in as and when it was created.</summary>
    /// <remarks>An unknown token answers <see cref="ShareFailure.AccountRequired"/>.</remarks>
    public async Task<(AccountDetails? Account, ShareFailure Failure)> ReadAsync(string token, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(token);
        // Carries only the bearer token and no body.
        using var request = Bearer(HttpMethod.Get, "/v1/account", token);
        var (status, body, failure, _) = await SendAsync(request, ct).ConfigureAwait(false);
        if (failure != ShareFailure.None)
            return (null, failure);
        // Any status but 200 goes through Map, so an unknown or ended token (401) reads as
        // AccountRequired.
        if (status != HttpStatusCode.OK)
            return (null, Map(status));

        // The address must pass AccountStore.IsEmail and created_at must read as a time; otherwise
        // the answer is Protocol.
        if (!TryRead(body, out var account) || !TryString(account, "email", out var email) || !AccountStore.IsEmail(email) || !TryTime(account, "created_at", out var created))
            return (null, ShareFailure.Protocol);

        return (new AccountDetails(email, created), ShareFailure.None);
    }

    /// <summary>Signs this computer's own authentication out on qualelia.com's side, or every one at once.</summary>
    /// <returns><see cref="ShareFailure.None"/> once the token no longer works, <i>including when it
    /// already did not</i>.</returns>
    public async Task<ShareFailure> SignOutAsync(string token, bool everywhere, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(token);
        // The everywhere flag picks the plural tokens path over the single token path; both use
        // this computer's token as proof.
        using var request = Bearer(HttpMethod.Delete, everywhere ? "/v1/account/tokens" : "/v1/account/token", token);
        var (status, _, failure, _) = await SendAsync(request, ct).ConfigureAwait(false);
        // A 401 counts as success because a token the server no longer accepts is already signed
        // out; other non-204 statuses go through Map.
        return failure != ShareFailure.None
            ? failure
            : status is HttpStatusCode.NoContent or HttpStatusCode.Unauthorized
                ? ShareFailure.None
                : Map(status);
    }

    /// <summary>Deletes the account on qualelia.com's side.</summary>
    /// <returns><c>None</c> once the server answered that the account is gone.</returns>
    public async Task<ShareFailure> DeleteAsync(string token, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(token);
        using var request = Bearer(HttpMethod.Delete, "/v1/account", token);
        var (status, _, failure, _) = await SendAsync(request, ct).ConfigureAwait(false);
        // Only 204 counts as deleted. Any other status, even another 2xx, goes through Map and
        // reads as Protocol unless Map names it.
        return failure != ShareFailure.None ? failure :
            status == HttpStatusCode.NoContent ? ShareFailure.None : Map(status);
    }

    /// <summary>What one failure reads as in words; empty for <see cref="ShareFailure.None"/>.</summary>
    public static string Describe(ShareFailure failure) => failure switch
    {
        ShareFailure.None => string.Empty,
        ShareFailure.Unavailable => Endpoint.Host + " is not taking sign-ins right now",
        ShareFailure.Refused => Endpoint.Host + " refused the request",
        ShareFailure.RateLimited => Endpoint.Host + " has had too many requests from this address; try again in a minute",
        ShareFailure.Network => Endpoint.Host + " could not be reached",
        ShareFailure.AccountRequired => "this computer's sign-in has ended; sign in again",
        _ => Endpoint.Host + " answered something qualelia does not understand",
    };

    /// <summary>Whether a value has the shape of an id or secret the server hands out.</summary>
    internal static bool IsId(string value) => AccountStore.IsServiceValue(value);

    /// <summary>
    /// Exactly <see cref="AccountSignIn.CodeLength"/> characters, each one an ASCII digit 0 to 9.
    /// </summary>
    private static bool IsCode(string value) =>
        value.Length == AccountSignIn.CodeLength && value.All(char.IsAsciiDigit);

    /// <summary>Builds a request carrying exactly one JSON object as its body.</summary>
    private static HttpRequestMessage Json(HttpMethod method, string path, Action<Utf8JsonWriter> write)
    {
        using var memory = new MemoryStream();
        // The writer sits in its own using block so that disposing it flushes every buffered byte
        // into memory before ToArray reads it; reading inside the block could send an incomplete
        // object.
        using (var json = new Utf8JsonWriter(memory))
        {
            json.WriteStartObject();
            // The callback writes only properties, because the enclosing object's start and end
            // are written around it.
            write(json);
            json.WriteEndObject();
        }

        var request = ShareClient.NewRequest(Endpoint, method, path);
        // The JSON is sent as a finished byte array with an explicit application/json content
        // type.
        request.Content = new ByteArrayContent(memory.ToArray());
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
        return request;
    }

    /// <summary>A request carrying this computer's own authentication as its bearer proof.</summary>
    private static HttpRequestMessage Bearer(HttpMethod method, string path, string token)
    {
        var request = ShareClient.NewRequest(Endpoint, method, path);
        // The token is sent as given, under the Bearer scheme.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    /// <summary>Sends one exchange through this client's handler within <see cref="Timeout"/>.</summary>
    private Task<(HttpStatusCode Status, byte[] Body, ShareFailure Failure, bool Dropped)> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
        ShareClient.SendAsync(_handler, request, Timeout, ct);

    /// <summary><see cref="SendAsync"/>'s exchange, answered with the server's reported time and
    /// retry hint as well.</summary>
    private Task<ShareClient.Answer> ExchangeAsync(HttpRequestMessage request, CancellationToken ct) =>
        ShareClient.ExchangeAsync(_handler, request, Timeout, ct);

    /// <summary>The handler every exchange of this client goes through.</summary>
    private readonly HttpMessageHandler _handler;

    /// <summary>What an account endpoint meant by this status.</summary>
    private static ShareFailure Map(HttpStatusCode status) => status switch
    {
        HttpStatusCode.BadRequest or HttpStatusCode.Forbidden => ShareFailure.Refused,
        HttpStatusCode.Unauthorized => ShareFailure.AccountRequired,
        HttpStatusCode.NotFound or HttpStatusCode.ServiceUnavailable => ShareFailure.Unavailable,
        HttpStatusCode.TooManyRequests => ShareFailure.RateLimited,
        _ => ShareFailure.Protocol,
    };

    /// <summary>The words for a refusal, with the server's own error text when it sent one.</summary>
    private static string Refusal(byte[] body) =>
        TryRead(body, out var answer) && TryString(answer, "error", out var error)
            ? Endpoint.Host + " refused the request: " + EntryNameSanitizer.SanitizeProse(error, 200).Text
            : Describe(ShareFailure.Refused);
}
