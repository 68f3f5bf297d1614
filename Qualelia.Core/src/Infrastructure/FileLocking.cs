/*
 * Tells whether .NET's advisory file locking is switched off in this process, by the
 * System.IO.DisableFileLocking runtime switch or the DOTNET_SYSTEM_IO_DISABLEFILELOCKING
 * variable; with it off, FileShare.None keeps no other process out on Unix.
 */
namespace Qualelia.Infrastructure;

public static class FileLocking
{
    /// <summary><see langword="true"/> when file locking is turned off for this process.</summary>
    public static bool IsDisabled { get; } =
        (AppContext.TryGetSwitch("System.IO.DisableFileLocking", out bool disabled) && disabled)
        || Environment.GetEnvironmentVariable("DOTNET_SYSTEM_IO_DISABLEFILELOCKING") is "1" or "true" or "TRUE" or "True";
}
