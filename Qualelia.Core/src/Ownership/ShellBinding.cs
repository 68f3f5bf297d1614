/*
 * Decides whether a shell load really comes from its shell parent and, if so, records that shell's
 * identity. Of walks the process chain upward from qualelia. The first entry must be qualelia
 * itself. Every process above it, up to the requested pid, must run as the requested shell family.
 * The matching process needs a recorded start time that agrees with any claimed start and, off
 * Windows, a terminal. On failure it returns null with a reason for the user in problem, and Name
 * and Shown turn process paths into comparable and printable names.
 */
using Qualelia.Core.Approval;
using Qualelia.Core.Ipc;

namespace Qualelia.Core.Ownership;

/// <summary>
/// The shell a load names, shown to the user and bound into the load. qualelia reads
/// the shell itself and prints the program the shell is running rather than taking
/// either from the request: the program is the argument blueprints use as a restriction,
/// so a requester-chosen name would let a pasted command tell qualelia it was
/// running under a shell that was never its parent. The identity is the matching
/// process's own program and the shell's program and start: a process and its program
/// do not fall apart, so a handle number behind it and a number taken apart, spoofable
/// flags out of the body do not stand in.
/// </summary>
/// <param name="Pid">The shell that started qualelia.</param>
/// <param name="Started">When it started, in ticks: the pid is reused, the start is not.</param>
/// <param name="Terminal">
/// The terminal session it is running in. A detached shell is a picker the user configured
/// as one: it is not an interactive session and attaches nothing.
/// </param>
/// <param name="Shell">The family it is printed as, which is how a request names one.</param>
/// <param name="Program">Its program, as running, for the access file; the family's name when its own is unreadable.</param>
/// <param name="App">
/// The app identity of the shell and the programs above it, bound into the load so the
/// grant is named to it and not to a requester the same user later runs. Null when
/// there is none.
/// </param>
internal sealed record ShellBinding(
    int Pid,
    long Started,
    long? Terminal,
    ShellKind Shell,
    string Program,
    string? App)
{
    /// <summary>
    /// Compared case-insensitively with the first chain entry's program name, and consulted only
    /// when the lineage is not already flagged as qualelia.
    /// </summary>
    internal const string Caller = "qualelia";

    /// <summary>
    /// Binds the lineage qualelia was actually started by to the shell the request names,
    /// or names the failure: qualelia is in the chain, the named shell is the nearest
    /// program above it, and that process was running as the family the shell is printed
    /// as. Bare <c>qualelia</c> is the name a shell-prompt run uses; anything else
    /// qualelia is reached under is a consuming program, whatever it is called, and a
    /// pasted command receives that lineage but can never appear in it. qualelia below
    /// the shell means some other process sits between them.
    /// </summary>
    internal static ShellBinding? Of(PeerLineage? lineage, ShellLoadRequest request, out string problem)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null lineage and an empty chain both stop here, before any entry is indexed.
        if (lineage?.Chain is not { Count: > 0 } chain)
        {
            problem = "qualelia could not read which program is asking";
            return null;
        }
        var qualelia = chain[0];
        // Everything after qualelia, nearest parent first; the loop's position indexes this list.
        var middle = chain.Skip(1).ToList();
        if (!lineage.IsQualelia && !string.Equals(Name(qualelia), Caller, StringComparison.OrdinalIgnoreCase))
        {
            problem = $"the program asking is {Shown(qualelia)}, not qualelia";
            return null;
        }
        // Nested shells of the same family are passed over. With a chain of qualelia, bash (pid
        // 90), bash (pid 80) and a request for pid 80, position 0 passes the family check but not
        // the pid, and position 1 binds. Any other program met first fails at once.
        for (var position = 0; position < middle.Count; position++)
        {
            var candidate = middle[position];
            if (!ShellKinds.RunsAs(request.Shell, Name(candidate)))
            {
                problem = position == 0
                    ? $"qualelia was started by {Shown(candidate)}, not by a {ShellKinds.Wire(request.Shell)} shell"
                    : $"{Shown(candidate)} stands between qualelia and the {ShellKinds.Wire(request.Shell)} shell, so the shell did not start it";
                return null;
            }
            if (candidate.Pid != request.ShellPid)
                continue;
            // A missing observed start always fails, while a claimed start is optional but must
            // equal the observed one when present.
            if (candidate.Started is not long started || (request.ShellStart is long claimed && claimed != started))
            {
                problem = "the shell named is not the one that started qualelia: it started at another time";
                return null;
            }
            if (!OperatingSystem.IsWindows() && candidate.Terminal is null)
            {
                problem = "the shell has no terminal, so it is not an interactive one";
                return null;
            }
            // problem is assigned on every path and is empty only on success.
            problem = string.Empty;
            return new ShellBinding(
                candidate.Pid,
                started,
                candidate.Terminal,
                request.Shell,
                candidate.Path ?? ShellKinds.Wire(request.Shell),
                RequesterIdentity.AppOf(new NonEmptyReadOnlyList<string>([.. lineage.Ancestors.Skip(position)])));
        }
        problem = "the shell named is not the one that started qualelia";
        return null;
    }

    private static string Name(ProcessFacts process)
    {
        // Backslashes become slashes first so Windows paths split like others; an unreadable path
        // gives the empty name, which can never equal Caller.
        return process.Path is { } path ? PeerLineage.ProgramName(path.Replace('\\', '/')) : string.Empty;
    }

    private static string Shown(ProcessFacts process)
    {
        // These names come from the processes themselves and end up in problem text, so they are
        // sanitized with a limit of 64; an unread path gets fixed wording instead.
        return process.Path is null
            ? "a program qualelia could not read"
            : DisplayTextSanitizer.Sanitize(Name(process), 64).Text;
    }
}
