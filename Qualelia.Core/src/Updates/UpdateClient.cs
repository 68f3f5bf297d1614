/*
 * Reads the release feed's files over HTTP: ReadAsync takes a small file (the feed, a checksum
 * sidecar) whole and DownloadAsync streams a package into a file, reporting the fraction done.
 * Paths are relative to the feed's origin, which QUALELIA_UPDATE_URL names (e.g. a stand-in on
 * this machine) and otherwise is qualelia's own release site. A failed exchange is a null or a
 * false, never an exception; only the caller's cancellation throws.
 */
using System.Net;
using System.Net.Http.Headers;

namespace Qualelia.Core.Updates;

/// <summary>The client of the release feed.</summary>
public sealed class UpdateClient
{
    /// <summary>The environment variable that points the feed elsewhere.</summary>
    public const string EnvironmentVariable = "QUALELIA_UPDATE_URL";

    /// <summary>qualelia's own release site, used when the environment names none.</summary>
    public static Uri QualeliaReleases { get; } = new("https://releases.qualelia.example/");

    /// <summary>How long one small read may take; a download is bounded only by cancellation.</summary>
    public static TimeSpan ReadTime { get; } = TimeSpan.FromSeconds(20);

    private readonly HttpMessageHandler _handler;
    private readonly Uri _origin;
    private readonly string? _running;

    /// <param name="handler">The transport; the caller keeps it.</param>
    /// <param name="origin">The folder the feed's paths are relative to.</param>
    /// <param name="running">The running version, named in the User-Agent.</param>
    public UpdateClient(HttpMessageHandler handler, Uri origin, string? running)
    {
        _handler = handler ?? throw new ArgumentNullException(nameof(handler));
        _origin = origin ?? throw new ArgumentNullException(nameof(origin));
        _running = running;
    }

    /// <summary>
    /// The feed's folder, read from the environment on each use: an https address, or an http one on
    /// this machine's loopback; anything else falls back to qualelia's own.
    /// </summary>
    public static Uri Origin => FromEnvironment(Environment.GetEnvironmentVariable(EnvironmentVariable)) ?? QualeliaReleases;

    /// <summary>A handler for the feed: no redirects, no cookies.</summary>
    public static HttpMessageHandler CreateTransport() => new SocketsHttpHandler
    {
        AllowAutoRedirect = false,
        UseCookies = false,
        ConnectTimeout = ReadTime,
    };

    /// <summary>The file at <paramref name="path"/>, or null when it is missing, unreadable or longer than <paramref name="most"/> bytes.</summary>
    public async Task<byte[]?> ReadAsync(string path, int most, CancellationToken ct)
    {
        using var time = CancellationTokenSource.CreateLinkedTokenSource(ct);
        time.CancelAfter(ReadTime);
        try
        {
            using HttpResponseMessage response = await SendAsync(path, time.Token).ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.OK || response.Content.Headers.ContentLength > most)
            {
                return null;
            }
            await using Stream body = await response.Content.ReadAsStreamAsync(time.Token).ConfigureAwait(false);
            var buffer = new MemoryStream();
            // One byte past the limit is enough to know the file is too long.
            byte[] chunk = new byte[4096];
            int read;
            while ((read = await body.ReadAsync(chunk, time.Token).ConfigureAwait(false)) > 0)
            {
                buffer.Write(chunk, 0, read);
                if (buffer.Length > most)
                {
                    return null;
                }
            }
            return buffer.ToArray();
        }
        catch (Exception e) when (e is HttpRequestException or IOException or OperationCanceledException && !ct.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>Streams the file at <paramref name="path"/> into <paramref name="into"/>; false when it did not arrive whole.</summary>
    public async Task<bool> DownloadAsync(string path, Stream into, IProgress<double>? progress, CancellationToken ct)
    {
        try
        {
            using HttpResponseMessage response = await SendAsync(path, ct).ConfigureAwait(false);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return false;
            }
            long? length = response.Content.Headers.ContentLength;
            await using Stream body = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            byte[] chunk = new byte[81920];
            long total = 0;
            int read;
            while ((read = await body.ReadAsync(chunk, ct).ConfigureAwait(false)) > 0)
            {
                await into.WriteAsync(chunk.AsMemory(0, read), ct).ConfigureAwait(false);
                total += read;
                if (length > 0)
                {
                    progress?.Report((double)total / length.Value);
                }
            }
            return length is null || total == length;
        }
        catch (Exception e) when (e is HttpRequestException or IOException)
        {
            return false;
        }
    }

    private async Task<HttpResponseMessage> SendAsync(string path, CancellationToken ct)
    {
        using var client = new HttpMessageInvoker(_handler, disposeHandler: false);
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_origin, path));
        if (_running is not null)
        {
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue("qualelia-app", _running));
        }
        return await client.SendAsync(request, ct).ConfigureAwait(false);
    }

    /// <summary>The folder an environment value names, ending in a slash so paths resolve beneath it.</summary>
    private static Uri? FromEnvironment(string? text)
    {
        if (!Uri.TryCreate(text, UriKind.Absolute, out var uri) || uri.UserInfo.Length > 0 || uri.Query.Length > 0 || uri.Fragment.Length > 0
            || !(uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback)))
        {
            return null;
        }
        return uri.AbsolutePath.EndsWith('/') ? uri : new Uri(uri.AbsoluteUri + "/");
    }
}
