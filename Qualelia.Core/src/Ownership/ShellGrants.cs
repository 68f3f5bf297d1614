/*
 * Remembers, for one unlocked session, the preview each shell was shown for a project, stage and
 * directory. Grant stores through Serves, which drops every grant when a different session arrives
 * and arranges for Forget to clear them when that session ends. Of answers only for that same live
 * session, and End removes a project and stage across all shells. All state is read and changed
 * under _gate.
 */
namespace Qualelia.Core.Ownership;

/// <summary>
/// The loads the user has shown, keyed by the shell and the project, for the session
/// they were shown in. An authenticated shell reading its environment is openable work
/// the allowance cannot mediate, because opening never passes through the broker; this
/// is what holds such a read to exactly what was shown and keeps the read off the
/// request pipe. A grant is the session's, so it does not survive the session's end:
/// every load rides the user's provider unlock, and routing is consequence
/// only while the provider is unlocked. Against another account's process the
/// grant does not reach: the consumer must match what the ownership evidence is partial
/// about.
/// </summary>
internal sealed class ShellGrants
{
    private readonly System.Threading.Lock _gate = new();
    private readonly Dictionary<Key, EnvPreview> _grants = [];
    /// <summary>
    /// The session whose grants _grants holds, or null when none is being served.
    /// </summary>
    private SessionLifetime? _unlock;

    internal int Count { get { using (_gate.EnterScope()) return _grants.Count; } }

    internal void Grant(SessionLifetime lifetime, ShellBinding shell, string project, string stage, string directory, EnvPreview shown)
    {
        ArgumentNullException.ThrowIfNull(lifetime);
        using (_gate.EnterScope())
        {
            if (!Serves(lifetime))
                return;
            // Storing again under the same key replaces the earlier preview.
            _grants[new Key(shell.Pid, shell.Started, shell.Terminal, project, stage, directory)] = shown;
        }
    }

    internal EnvPreview? Of(SessionLifetime lifetime, ShellBinding shell, string project, string stage, string directory)
    {
        ArgumentNullException.ThrowIfNull(lifetime);
        using (_gate.EnterScope())
            return _unlock == lifetime && lifetime.IsLive && _grants.TryGetValue(new Key(shell.Pid, shell.Started, shell.Terminal, project, stage, directory), out var shown)
                ? shown
                : null;
    }

    internal int End(string project, string stage)
    {
        using (_gate.EnterScope())
        {
            // Matches on project and stage only, so every shell and directory with them goes. The
            // keys are copied to a list first so the dictionary is not changed while it is
            // enumerated.
            var removed = _grants.Keys
                .Where(key => string.Equals(key.Project, project, StringComparison.Ordinal) && string.Equals(key.Stage, stage, StringComparison.Ordinal))
                .ToList();
            removed.ForEach(key => _grants.Remove(key));
            return removed.Count;
        }
    }

    private bool Serves(SessionLifetime lifetime)
    {
        if (_unlock == lifetime)
            return lifetime.IsLive;
        // A different session, live or not, first wipes the previous one's grants.
        _grants.Clear();
        _unlock = null;
        if (!lifetime.IsLive)
            return false;
        _unlock = lifetime;
        lifetime.Ended.Register(() => Forget(lifetime));
        // Checked again because the session may have ended after the first check.
        return lifetime.IsLive;
    }

    private void Forget(SessionLifetime lifetime)
    {
        using (_gate.EnterScope())
        {
            // A callback from a session that has since been replaced must not wipe the newer
            // session's grants.
            if (_unlock != lifetime)
                return;
            _grants.Clear();
            _unlock = null;
        }
    }

    /// <summary>
    /// Start and Terminal together with the pid keep a reused pid from matching an older shell's
    /// grant.
    /// </summary>
    private readonly record struct Key(int Pid, long Started, long? Terminal, string Project, string Stage, string Directory);
}
