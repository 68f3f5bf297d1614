/*
 * Runs a separate pipe listener for process launches that forwards only attach and environment
 * requests to the SessionAuthority. Listen wraps the authority in PassesOnly and gives it, with
 * the set of served message kinds, to an ApproverListener at the given name. NewName produces such
 * a name from 8 random bytes as 16 lower-case hex characters after the prefix, and RunAsync and
 * Dispose pass straight through to the listener.
 */
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>
/// The short-lived endpoint a vault open, and only a vault open, travels over.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why it is not the primary pipe.</b> A launch is a recipient with no prior agreement about which credential it
/// will use, so it cannot pick the name the credential's pipes share.
/// </para>
/// <para>
/// <b>Why it carries only attach and environment.</b> Here the randomised name is the admission, and the launcher
/// holds and presents it. The handler refuses to reach a list or a credential request regardless.
/// </para>
/// </remarks>
public sealed class LaunchEndpoint : IDisposable
{
    /// <summary>The prefix on every launch endpoint's name.</summary>
    public const string Prefix = "qualelia-launch-";

    private readonly ApproverListener _listener;

    /// <summary>
    /// Private, so every instance comes from Listen, which creates the listener the endpoint owns.
    /// </summary>
    private LaunchEndpoint(string name, ApproverListener listener)
    {
        Name = name;
        _listener = listener;
    }

    /// <summary>The endpoint's name, as the launcher was handed it.</summary>
    public string Name { get; }

    /// <summary>A fresh name, unguessable from outside the two processes it is handed between.</summary>
    /// <remarks>Used as a pipe <em>name</em>, so the entropy has to be in the name itself.</remarks>
    public static string NewName() => Prefix + Convert.ToHexStringLower(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8));

    /// <summary>Listens at <paramref name="name"/>, handing attaches and environments to <paramref name="authority"/>.</summary>
    public static LaunchEndpoint Listen(string name, SessionAuthority authority)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(authority);

        // Two things restrict this endpoint: the _serves set is given to the listener, and
        // PassesOnly throws for list and credential requests whatever the listener passes on.
        ApproverListener listener = new(name, new PassesOnly(authority), _serves, "launch-");
        return new LaunchEndpoint(name, listener);
    }

    /// <summary>Serves until <paramref name="cancellationToken"/> is cancelled.</summary>
    public Task RunAsync(CancellationToken cancellationToken) => _listener.RunAsync(cancellationToken);

    /// <inheritdoc/>
    public void Dispose() => _listener.Dispose();

    // Only these serve on a launch pipe.
    private static readonly HashSet<ApproverMessageKind> _serves = [ApproverMessageKind.Attach, ApproverMessageKind.EnvProfile];

    /// <summary>Grants the two launch messages and refuses the rest.</summary>
    private sealed class PassesOnly(SessionAuthority authority) : IApproverHandler
    {
        /// <summary>
        /// Client and Exposure are cleared before the attach is forwarded, so whatever a launcher
        /// put in those fields never reaches the authority.
        /// </summary>
        public ValueTask<AttachReply> AttachAsync(AttachRequest request, string connectionId, CancellationToken cancellationToken)
            => authority.AttachAsync(request with { Client = null, Exposure = null }, connectionId, cancellationToken);

        /// <summary>
        /// A list request is refused by throwing NotSupportedException rather than by returning an
        /// empty reply.
        /// </summary>
        public ValueTask<NamesReply> ListAsync(NamesRequest request, string connectionId, CancellationToken cancellationToken)
            => throw new NotSupportedException("the launch endpoint lists nothing");

        public ValueTask<CredentialReply> RequestAsync(CredentialRequest request, string connectionId, CancellationToken cancellationToken)
            => throw new NotSupportedException("the launch endpoint releases no credential");

        /// <summary>
        /// Environment requests are forwarded to the authority's ReleaseLaunchAsync unchanged,
        /// unlike attaches.
        /// </summary>
        public ValueTask<EnvReply> ReleaseEnvAsync(EnvRequest request, string connectionId, CancellationToken cancellationToken)
            => authority.ReleaseLaunchAsync(request, connectionId, cancellationToken);

        /// <summary>
        /// Disconnects are forwarded for every connection, including ones whose requests were
        /// refused.
        /// </summary>
        public void Disconnected(string connectionId) => authority.Disconnected(connectionId);
    }
}
