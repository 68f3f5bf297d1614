/*
 * Exposes the assembly's informational version, read once at type initialization with any build
 * metadata cut off, along with the native Argon2 binding value as given.
 */
using System.Reflection;
using Qualelia.Core.Internal;

namespace Qualelia.Core;

public static class CoreInfo
{
    public static string NativeArgon2 => Qualelia.Core.Internal.NativeArgon2.Bound;

    public static string Version { get; } = ReadVersion();

    private static string ReadVersion()
    {
        string? version = typeof(CoreInfo).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        // A missing or empty attribute yields a fixed placeholder, never null.
        if (string.IsNullOrEmpty(version))
            return "0.0.0-unknown";

        // .NET appends "+<source-revision-sha>" to the informational version for every build off a git
        // checkout, and that metadata has no place in anything shown to or sent by the user.
        int plus = version.IndexOf('+', StringComparison.Ordinal);

        // For example, "1.4.0+abc" becomes "1.4.0".
        return plus < 0 ? version : version[..plus];
    }
}
