/*
 * Resolves the program a command names the way a shell would: a name with a separator against
 * the working folder, a bare name against each folder of a PATH value, trying PATHEXT's
 * extensions on Windows; relative folders are taken from the working folder. Off Windows only an
 * executable file counts.
 */
using System.Diagnostics.CodeAnalysis;

namespace Qualelia.Core.Launch;

/// <summary>Finds the file a command starts.</summary>
public static class RunProgram
{
    /// <summary>
    /// The file <paramref name="name"/> starts, searched in <paramref name="pathVariable"/>'s folders;
    /// false with the reason when there is none.
    /// </summary>
    public static bool TryResolve(
        string name, string? pathVariable, string workingDirectory, string? pathExtensions,
        [NotNullWhen(true)] out string? program, out string problem)
    {
        program = null;
        problem = string.Empty;
        string[] extensions = OperatingSystem.IsWindows()
            ? ["", .. (pathExtensions ?? ".COM;.EXE;.BAT;.CMD").Split(';', StringSplitOptions.RemoveEmptyEntries)]
            : [""];

        IEnumerable<string> folders = name.IndexOfAny(['/', '\\']) >= 0
            ? [workingDirectory]
            : (pathVariable ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries);
        foreach (var folder in folders)
        {
            foreach (var extension in extensions)
            {
                var candidate = Path.GetFullPath(Path.Combine(folder, name + extension), workingDirectory);
                if (File.Exists(candidate) && Executable(candidate))
                {
                    program = candidate;
                    return true;
                }
            }
        }

        problem = $"{name} is not found";
        return false;
    }

    private static bool Executable(string path) => OperatingSystem.IsWindows()
        || (File.GetUnixFileMode(path) & (UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute)) != 0;
}
