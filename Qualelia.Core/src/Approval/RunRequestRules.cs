/*
 * The checks on a run an agent asks for that do not need the vault: which variable names decide
 * how a program is found, loaded or started, and so deserve a word of their own in the prompt.
 */
namespace Qualelia.Core.Approval;

/// <summary>Rules about what a run asks for.</summary>
public static class RunRequestRules
{
    /// <summary>Variables the loader, the shell or a runtime reads to decide what actually runs.</summary>
    private static readonly HashSet<string> Starting = new(StringComparer.Ordinal)
    {
        "PATH", "LD_PRELOAD", "LD_LIBRARY_PATH", "LD_AUDIT", "BASH_ENV", "ENV", "ZDOTDIR", "PROMPT_COMMAND", "SHELLOPTS",
        "IFS", "NODE_OPTIONS", "NODE_PATH", "PYTHONPATH", "PYTHONSTARTUP", "PYTHONHOME", "PERL5OPT", "PERL5LIB", "RUBYOPT",
        "RUBYLIB", "JAVA_TOOL_OPTIONS", "_JAVA_OPTIONS", "JDK_JAVA_OPTIONS", "CLASSPATH", "GIT_EXEC_PATH", "GIT_SSH",
        "GIT_SSH_COMMAND", "EDITOR", "VISUAL", "PAGER", "COMSPEC", "PATHEXT",
    };

    /// <summary>Whether setting <paramref name="name"/> changes which program starts or how it loads.</summary>
    public static bool ChangesHowProgramsStart(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        var upper = name.ToUpperInvariant();
        return Starting.Contains(upper) || upper.StartsWith("DYLD_", StringComparison.Ordinal) || upper.StartsWith("LD_", StringComparison.Ordinal);
    }
}
