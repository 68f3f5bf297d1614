/*
 * Posts queued crash reports from a CrashOutbox to one checked endpoint, and decides from each
 * HTTP answer whether a report leaves the outbox. RunAsync waits on the injected TimeProvider and
 * calls SendWaitingAsync once per pass. SendWaitingAsync walks the waiting reports, calls
 * PostAsync for each and removes the ones it settled. PostAsync sends through the caller's handler
 * under a Polly timeout. On 429 or 503 it moves the shared _notBefore through WaitAfter, and later
 * passes then return at once until that moment. TryResolveEndpoint and CreateTransport prepare
 * what the constructor takes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Polly;
using Polly.Timeout;

namespace Qualelia.Core.CrashReports;

/// <summary>
/// Uploads the crash reports the outbox keeps, while the app is running.
/// One POST per report, oldest first, a capped number per pass. A 204, a
/// 400 or a 413 (the server will not take it) clears the report. Any other
/// answer, or a network error, keeps it, and the next pass tries again.
///
/// The endpoint may answer 429 or 503 with Retry-After. Retry-After sets
/// how long this process does not ask again (capped, so a server cannot
/// park it forever). After that, the next hourly pass tries the waiting
/// reports again.
/// </summary>
public sealed class CrashSender
{
    public const string EnvironmentVariable = "QUALELIA_CRASH_URL";

    /// <summary>
    /// The only address a crash report is ever POSTed to. An override
    /// named by the environment is accepted only when it is a bare
    /// loopback origin, so a local test can redirect the hop and no
    /// other value can turn a planted variable into an exfiltration
    /// endpoint.
    /// </summary>
    public static Uri QualeliaApi { get; } = new Uri("https://api.qualelia.example");

    private const string _path = "/v1/crash";

    /// <summary>
    /// With one pass an hour, a backlog of 25 reports that are all taken drains over three passes
    /// (10, 10, 5).
    /// </summary>
    internal const int ReportsPerPass = 10;

    internal static TimeSpan FirstPass { get; } = TimeSpan.FromSeconds(30);
    internal static TimeSpan BetweenPasses { get; } = TimeSpan.FromHours(1);
    /// <summary>
    /// Used both as the Polly timeout for a whole send and as the connect timeout in
    /// CreateTransport.
    /// </summary>
    internal static TimeSpan RequestTime { get; } = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Caps the stand-down in WaitAfter. A Retry-After of two days still resumes sending after 24
    /// hours.
    /// </summary>
    internal static TimeSpan LongestRetryAfter { get; } = TimeSpan.FromHours(24);

    /// <summary>
    /// Accepted and Refused both remove the report, but only Accepted is counted. Kept ends the
    /// pass.
    /// </summary>
    private enum Outcome
    {
        Accepted,
        Refused,
        Kept
    }

    private readonly HttpMessageHandler _handler;
    private readonly Uri _endpoint;
    private readonly CrashOutbox _outbox;
    private readonly TimeProvider _clock;
    private readonly ResiliencePipeline _timeout;
    /// <summary>
    /// Starts in the past, so the first pass is never skipped. WaitAfter only ever sets it to a
    /// moment later than now.
    /// </summary>
    private DateTimeOffset _notBefore = DateTimeOffset.MinValue;

    public CrashSender(HttpMessageHandler handler, Uri endpoint, CrashOutbox outbox, TimeProvider? clock = null)
    {
        ArgumentNullException.ThrowIfNull(handler);
        ArgumentNullException.ThrowIfNull(endpoint);
        ArgumentNullException.ThrowIfNull(outbox);
        // Either the fixed host over https on its default port, or an http or https loopback
        // origin. Anything else throws, so _endpoint is always one of these.
        if (!IsQualeliaApi(endpoint) && !IsLoopbackOrigin(endpoint)) {
            throw new ArgumentException("crash reports go only to api.qualelia.example or a loopback server", nameof(endpoint));
        }

        _handler = handler;
        _endpoint = endpoint;
        _outbox = outbox;
        _clock = clock ?? TimeProvider.System;
        // The timeout reads the same clock as the loop, so a test clock drives it too. When it
        // fires, the exception it throws reaches the catch in PostAsync and the report is kept.
        _timeout = new ResiliencePipelineBuilder
        {
            TimeProvider = _clock
        }
        .AddTimeout(RequestTime)
        .Build();
    }

    /// <summary>
    /// Names the origin the reports go to from an override read out of an
    /// untrusted environment. A missing value means the fixed endpoint. A
    /// malformed or non-loopback value is refused whole, so no planted
    /// variable can point this at a remote host.
    /// </summary>
    public static bool TryResolveEndpoint(string? fromEnvironment, [NotNullWhen(true)] out Uri? endpoint)
    {
        if (string.IsNullOrEmpty(fromEnvironment)) {
            endpoint = QualeliaApi;
            return true;
        }

        endpoint = Uri.TryCreate(fromEnvironment, UriKind.Absolute, out Uri? uri) && IsLoopbackOrigin(uri)
            ? new Uri(uri!.GetLeftPart(UriPartial.Authority))
            : null;
        return endpoint is not null;
    }

    // connects with the host's own name: the endpoint is only ever the fixed
    // crash host (or a loopback test server). No redirects, no stored
    // cookies, no content coding to undo, and no carrier for a trace context.
    public static HttpMessageHandler CreateTransport()
    {
        return new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseCookies = false,
            AutomaticDecompression = DecompressionMethods.None,
            ActivityHeadersPropagator = null,
            ConnectTimeout = RequestTime
        };
    }

    /// <summary>
    /// The loop the app runs: a first pass shortly after start, then once
    /// an hour while it stays up, until cancelled. The timing comes from
    /// the clock, so the tests do not wait in real time.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        TimeSpan wait = FirstPass;
        // WaitedAsync returns false once the token is cancelled. A cancel that arrives during a
        // send is caught in PostAsync as Kept, and the next wait then ends the loop.
        while (await WaitedAsync(wait, ct).ConfigureAwait(false)) {
            await SendWaitingAsync(ct).ConfigureAwait(false);
            wait = BetweenPasses;
        }
    }

    /// <summary>
    /// Sends up to <see cref="ReportsPerPass"/> waiting reports; returns
    /// how many the server accepted. Stops at the first report that has
    /// to stay, so the rest wait behind it.
    /// </summary>
    public async Task<int> SendWaitingAsync(CancellationToken ct)
    {
        if (_clock.GetUtcNow() < _notBefore) {
            return 0; // the server asked us to stand down, and the time it named is not up
        }

        int accepted = 0;
        // Take is applied before any removal, so one pass never looks at more than ten reports.
        foreach (CrashReport report in _outbox.Waiting().Take(ReportsPerPass)) {
            Outcome outcome = await PostAsync(report, ct).ConfigureAwait(false);
            // Example: A answers 204, B answers 400, C answers 500. A and B are removed, the
            // method returns 1, and C and everything after it wait for the next pass.
            if (outcome == Outcome.Kept) {
                break;
            }
            _outbox.Remove(report);
            if (outcome == Outcome.Accepted) {
                accepted++;
            }
        }
        return accepted;
    }

    private async Task<Outcome> PostAsync(CrashReport report, CancellationToken ct)
    {
        try {
            // the handler is the caller's and outlives this request, so
            // disposing the invoker must not dispose the handler
            using var client = new HttpMessageInvoker(_handler, disposeHandler: false);
            // _path starts with a slash, so it replaces the origin's root path rather than being
            // appended to it.
            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_endpoint, _path));
            request.Content = new ReadOnlyMemoryContent(report.Json);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            // a send that does not answer in time is cancelled and the report kept
            using HttpResponseMessage response = await _timeout
                .ExecuteAsync(token => new ValueTask<HttpResponseMessage>(client.SendAsync(request, token)), ct)
                .ConfigureAwait(false);
            switch (response.StatusCode) {
                case HttpStatusCode.NoContent:
                    return Outcome.Accepted;

                case HttpStatusCode.BadRequest:
                case HttpStatusCode.RequestEntityTooLarge:
                    return Outcome.Refused; // holding it would not change the answer

                case HttpStatusCode.TooManyRequests:
                case HttpStatusCode.ServiceUnavailable:
                    // The report is kept as well, so this pass stops here and later passes skip
                    // until _notBefore.
                    WaitAfter(response.Headers.RetryAfter);
                    return Outcome.Kept;

                default:
                    return Outcome.Kept;
            }
        } catch (Exception) {
            return Outcome.Kept; // the network is down or too slow: try again next pass
        }
    }

    /// <summary>Stands down for what the server asked, bounded so no header parks it for good.</summary>
    private void WaitAfter(RetryConditionHeaderValue? retryAfter)
    {
        DateTimeOffset now = _clock.GetUtcNow();
        // A delta wins over a date. With no header the wait is zero and nothing is set, so the
        // next hourly pass tries again.
        TimeSpan wait = retryAfter?.Delta
            ?? (retryAfter?.Date is { } date ? date - now : TimeSpan.Zero);
        // A Retry-After date already in the past gives a negative wait and is ignored. For
        // example, Retry-After: 120 sets _notBefore two minutes ahead.
        if (wait > TimeSpan.Zero) {
            _notBefore = now + (wait < LongestRetryAfter ? wait : LongestRetryAfter);
        }
    }

    private async Task<bool> WaitedAsync(TimeSpan wait, CancellationToken ct)
    {
        try {
            await Task.Delay(wait, _clock, ct).ConfigureAwait(false);
            return true;
        } catch (OperationCanceledException) {
            return false;
        }
    }

    // a real origin and nothing with it: crash reports go to a root address,
    // and a path or query on it is either a mistake or someone else's page
    private static bool IsOrigin(Uri uri)
    {
        return uri.IsAbsoluteUri
            && uri.UserInfo.Length == 0
            && uri.AbsolutePath == "/"
            && uri.Query.Length == 0
            && uri.Fragment.Length == 0;
    }

    private static bool IsQualeliaApi(Uri uri)
    {
        return IsOrigin(uri)
            && uri.Scheme == Uri.UriSchemeHttps
            && uri.IsDefaultPort
            && string.Equals(uri.Host, QualeliaApi.Host, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsLoopbackOrigin(Uri uri)
    {
        // IsLoopback holds for localhost, 127.x.x.x and ::1. Either scheme is allowed here, unlike
        // the fixed host, which must use https.
        return IsOrigin(uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            && uri.IsLoopback;
    }
}
