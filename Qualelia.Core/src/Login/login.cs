/*
 * Wraps the two registry keys that decide whether the app starts at sign-in: a named value under
 * the per-user Run key, and the startup-approval key that can mark it disabled. Both sit behind
 * interfaces that handle one value by name.
 */
namespace Qualelia.Core.Login;

/// <summary>
/// Port onto the per-user Run key: HKCU\Software\Microsoft\Windows\CurrentVersion\Run.
/// Read/write/delete of one value by name, nothing more.
/// </summary>
public interface IRunKey
{
    string? Read(string name);

    bool Write(string name, string value);

    bool Delete(string name);
}

/// <summary>
/// Port onto the startup-approval key the Settings window's Startup-apps listing is drawn from.
/// </summary>
public interface IStartupApproval
{
    /// <summary>Whether the name carries the disabled state.</summary>
    bool IsDisabled(string name);

    /// <summary>False only when the key cannot be written at all.</summary>
    bool Clear(string name);
}
