/*
 * Answers the requests that release a project stage's variables: a program's env request, a launch
 * pass the app minted, an agent's run and a terminal's shell load. Each reads the stage from the
 * vault the session holds now and asks the person through the approval gate; a launch pass was
 * asked in the app already, and a shell shown the same stage before gets it again without a prompt.
 * Values leave only on an allowed answer; the authority records every reply before it goes.
 */
using Qualelia.Core.Approval;
using Qualelia.Core.Audit;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>Decides env, launch, run and shell-load requests for one vault session.</summary>
internal sealed class SessionEnvReleaser(SessionEnvironments environments)
{
    /// <summary>The profile a run names when it names none.</summary>
    internal const string DefaultProfile = "dev";

    private readonly ShellGrants _grants = new();

    /// <summary>A program's ask for a stage: the person sees the command, folder and keys, and allows or not.</summary>
    internal async ValueTask<EnvReply> EnvAsync(EnvRequest request, AuditClient client, SessionLifetime lifetime, CancellationToken cancellationToken)
    {
        var resolved = Resolve(lifetime, request.Project, request.Profile, request.Keys, out _);
        if (resolved.Outcome != EnvOutcome.Resolved)
        {
            return Unresolved(resolved);
        }

        var prompt = EnvReleasePrompt.For(client.Name, client.Label, resolved, request.Command, request.Directory, request.FileLines);
        var answer = await environments.Gate.AskAsync($"env\0{request.Project}\0{request.Profile}", prompt, cancellationToken).ConfigureAwait(false);
        return answer.Releases() && lifetime.IsLive
            ? new EnvReply(resolved, "a person allowed it")
            : Declined(request.Project, request.Profile, answer, lifetime);
    }

    /// <summary>The stage a launch pass was minted for; the app asked already, so only a stage changed since is refused.</summary>
    internal EnvReply Launch(LaunchClaim claim, SessionLifetime lifetime)
    {
        var resolved = Resolve(lifetime, claim.Project, claim.Profile, null, out _);
        if (resolved.Outcome != EnvOutcome.Resolved)
        {
            return Unresolved(resolved);
        }

        return resolved.Variables.Select(static variable => variable.Key).SequenceEqual(claim.Preview.Keys, StringComparer.Ordinal)
            ? new EnvReply(resolved, "launched from the app")
            : new EnvReply(EnvResolved.Refused(claim.Project, EnvOutcome.ChangedWhileAsked, "the stage changed since the app showed it", claim.Profile, null),
                "the stage changed since the app showed it") { Refusal = AuditMethod.VaultChanged };
    }

    /// <summary>An agent's run with a project's stage: the person sees the command, each variable and its item.</summary>
    internal async ValueTask<RunReply> RunAsync(RunRequest request, AuditClient client, string asker, SessionLifetime lifetime, CancellationToken cancellationToken)
    {
        var profile = request.Profile.Length > 0 ? request.Profile : DefaultProfile;
        if (request.Command.Count == 0 || request.Project is not { Length: > 0 } project)
        {
            return new RunReply(EnvResolved.Refused(request.Project ?? string.Empty, EnvOutcome.NoProject, null, profile, null), AuditMethod.InvalidRequest,
                request.Command.Count == 0 ? "the request names no command" : "the run names no project; this qualelia process fills runs from a project's stage only");
        }

        var resolved = Resolve(lifetime, project, profile, null, out var members);
        if (resolved.Outcome != EnvOutcome.Resolved)
        {
            var unresolved = Unresolved(resolved);
            return new RunReply(unresolved.Set, unresolved.Refusal!.Value, unresolved.Reason);
        }

        var prompt = RunPrompt.For(client.Name, client.Label, request.Command[0], request.Command, request.Directory, profile, request.Reason,
            [.. members.Select(static member => new RunPromptVariable(member.Key, ApprovalPrompt.Shown(member.Entry.Name), member.Key))]);
        var answer = await environments.Gate.AskAsync([$"run\0{project}\0{profile}"], prompt, cancellationToken, asker).ConfigureAwait(false);
        if (!answer.Releases() || !lifetime.IsLive)
        {
            var declined = Declined(project, profile, answer, lifetime);
            return new RunReply(declined.Set, declined.Refusal!.Value, declined.Reason);
        }

        return new RunReply(resolved, AuditMethod.Prompt, "a person allowed the run") { Entries = [.. resolved.Entries.Select(ApprovalPrompt.Shown)] };
    }

    /// <summary>A terminal's load of a stage, bound to the shell that started qualelia; the method says how it was decided.</summary>
    internal async ValueTask<(EnvReply Reply, AuditMethod Method)> ShellAsync(ShellLoadRequest request, PeerLineage? lineage, SessionLifetime lifetime, CancellationToken cancellationToken)
    {
        if (ShellBinding.Of(lineage, request, out var problem) is not { } shell)
        {
            return (new EnvReply(EnvResolved.Refused(request.Project, EnvOutcome.Unauthorized, problem, request.Stage, null), problem), AuditMethod.Blocked);
        }

        var resolved = Resolve(lifetime, request.Project, request.Stage, null, out var members);
        if (resolved.Outcome != EnvOutcome.Resolved)
        {
            var unresolved = Unresolved(resolved);
            return (unresolved, unresolved.Refusal!.Value);
        }

        var preview = new EnvPreview(request.Project, request.Stage, [.. members.Select(static member => member.Key)],
            [.. members.Select(static member => new EnvPreviewSource(member.Key, member.Entry.Name))]);
        if (_grants.Of(lifetime, shell, request.Project, request.Stage, request.Directory) is { } shown
            && shown.Keys.SequenceEqual(preview.Keys, StringComparer.Ordinal) && shown.Sources.SequenceEqual(preview.Sources))
        {
            return (new EnvReply(resolved, "shown to this terminal before"), AuditMethod.ShellGrant);
        }

        var prompt = ShellLoadPrompt.For(preview, request.Directory, shell.Program, shell.App) with { FileLines = request.FileLines ?? [] };
        var answer = await environments.Gate.AskAsync($"shell\0{shell.Pid}\0{request.Project}\0{request.Stage}", prompt, cancellationToken).ConfigureAwait(false);
        if (!answer.Releases() || !lifetime.IsLive)
        {
            var declined = Declined(request.Project, request.Stage, answer, lifetime);
            return (declined, declined.Refusal!.Value);
        }

        _grants.Grant(lifetime, shell, request.Project, request.Stage, request.Directory, preview);
        return (new EnvReply(resolved, "a person allowed it in this terminal"), AuditMethod.Prompt);
    }

    /// <summary>Whether the shell asking still holds a load of the stage in the folder.</summary>
    internal ShellAliveReply Alive(ShellLoadRequest request, PeerLineage? lineage, SessionLifetime lifetime)
    {
        if (ShellBinding.Of(lineage, request, out var problem) is not { } shell)
        {
            return new ShellAliveReply(false, problem);
        }

        return _grants.Of(lifetime, shell, request.Project, request.Stage, request.Directory) is not null
            ? new ShellAliveReply(true, "loaded")
            : new ShellAliveReply(false, "this terminal holds no load of that stage");
    }

    /// <summary>The stage as the vault holds it now, or why it cannot be given.</summary>
    private EnvResolved Resolve(SessionLifetime lifetime, string project, string profile, IReadOnlyList<string>? keys, out IReadOnlyList<EnvMember> members)
    {
        members = [];
        if (environments.VaultFor(lifetime) is not { } vault)
        {
            return EnvResolved.Refused(project, EnvOutcome.Locked, "the vault is locked; unlock it in the qualelia app", profile, null);
        }

        return EnvResolution.Resolve(vault.ReadEnvSnapshot(), project, profile, keys is { Count: > 0 } ? keys : null, environments.Clock.GetUtcNow(), out members);
    }

    private static EnvReply Unresolved(EnvResolved resolved)
    {
        var reason = resolved.Refusal.Length > 0 ? resolved.Refusal : string.Join("; ", resolved.Problems.Select(static problem => problem.Key + " " + problem.Reason));
        return new EnvReply(EnvResolved.Refused(resolved.Project, resolved.Outcome, reason, resolved.Profile, resolved.Problems), reason)
        {
            Refusal = resolved.Outcome switch
            {
                EnvOutcome.Locked => AuditMethod.VaultLocked,
                EnvOutcome.Unusable => AuditMethod.Unfillable,
                _ => AuditMethod.OutOfScope,
            },
        };
    }

    private static EnvReply Declined(string project, string? profile, ApprovalAnswer answer, SessionLifetime lifetime)
    {
        var because = !lifetime.IsLive ? "the vault locked while a person was asked" : answer switch
        {
            ApprovalAnswer.Denied => "a person denied it",
            ApprovalAnswer.Cooldown => "the same request was refused a moment ago",
            ApprovalAnswer.TimedOut => "nobody answered inside the window",
            ApprovalAnswer.Busy => "another prompt was already waiting for an answer",
            ApprovalAnswer.Cancelled => "the asker gave up before anybody answered",
            ApprovalAnswer.NoChannel => "there was nowhere to ask a person",
            _ => "asking a person went wrong",
        };
        return new EnvReply(EnvResolved.Refused(project, EnvOutcome.Declined, because, profile, null), because)
        {
            Refusal = lifetime.IsLive ? answer.ToAuditMethod() : AuditMethod.VaultLocked,
        };
    }
}
