/*
 * The token-env request: a program presents a scoped token for one project stage and, when the
 * token is one the saved vault holds, unexpired and its scope reaches that stage, gets the stage's
 * variables (or the one key the scope names) without a prompt. A stage any of whose items asks
 * every time is refused. Every answer is recorded as a token run naming the token; a set the log
 * could not take is refused instead.
 */
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;
using Qualelia.Core.Tokens;

namespace Qualelia.Core.Ownership;

public sealed partial class SessionAuthority
{
    public ValueTask<EnvReply> ReleaseTokenEnvAsync(TokenEnvRequest request, string connectionId, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        TokenInfo? info = null;
        EnvReply reply;
        var why = Refusal(request.Session, out var lifetime);
        if ((why is null ? _environments.VaultFor(lifetime) : null) is not { } vault)
        {
            reply = Refused(request, EnvOutcome.NoSession, why?.Reason ?? "the vault is locked", why?.Method ?? AuditMethod.VaultLocked);
        }
        else
        {
            var check = ScopedTokens.Check(vault, request.Token, _clock.GetUtcNow(), out var token);
            info = token?.Info;
            var reach = token is null ? null : ScopedTokens.Reach(token.Scope, request.Project, request.Profile);
            if (check != TokenCheck.Valid)
            {
                reply = Refused(request, EnvOutcome.Unauthorized, check switch
                {
                    TokenCheck.Expired => "the token has expired",
                    TokenCheck.Unsaved or TokenCheck.ChangedOnDisk => "the vault has changes not saved yet; save it and try again",
                    TokenCheck.Unreadable => "the vault's file cannot be read",
                    _ => "the token is not one this vault holds; it may have been revoked",
                }, AuditMethod.Token);
            }
            else if (reach is null)
            {
                reply = Refused(request, EnvOutcome.Unauthorized, $"the token's scope {token!.Scope} does not reach {request.Project}/{request.Profile}", AuditMethod.OutOfScope);
            }
            else
            {
                var snapshot = vault.ReadEnvSnapshot();
                var set = EnvResolution.Resolve(snapshot, request.Project, request.Profile, reach.Count == 0 ? null : reach, _clock.GetUtcNow(), out var members);
                reply = members.Any(member => EnvResolution.RequiresLiveApproval(member.Entry))
                    ? Refused(request, EnvOutcome.Unauthorized, "an item of this stage is asked about every time, which a token cannot answer", AuditMethod.OutOfScope)
                    : new EnvReply(set, set.Refusal);
            }
        }

        var recorded = _recorder.Recorded(RequestRecords.TokenRun(request.Project, request.Profile, info, reply, request.Session, _vault.Key));
        return ValueTask.FromResult(reply.Set.Outcome == EnvOutcome.Resolved && !recorded
            ? Refused(request, EnvOutcome.Unusable, "the audit log could not be written, so nothing was released", AuditMethod.Failed)
            : reply);
    }

    private static EnvReply Refused(TokenEnvRequest request, EnvOutcome outcome, string reason, AuditMethod method) =>
        new(EnvResolved.Refused(request.Project, outcome, reason, request.Profile, null), reason) { Refusal = method };
}
