/*
 * Reads, writes and deletes string values kept as the default value of subkeys under
 * HKEY_CURRENT_USER. I/O, access and security failures become a null or false result instead of an
 * exception. Each call opens and disposes its own key handle.
 */
using System.Runtime.Versioning;
using System.Security;
using Microsoft.Win32;

namespace Qualelia.Core.Browser;

/// <summary>
/// Host registrations kept as the default values of keys under the
/// current user's registry hive.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class RegistryHostKeys : IHostRegistry
{
    public string? Read(string key)
    {
        try
        {
            using var subKey = Registry.CurrentUser.OpenSubKey(key);
            // A missing key gives a null subKey and so null, and a default value that is not a
            // string also reads as null.
            return subKey?.GetValue(null) as string;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or SecurityException)
        {
            return null;
        }
    }

    public bool Write(string key, string value)
    {
        try
        {
            using var subKey = Registry.CurrentUser.CreateSubKey(key, true);
            subKey.SetValue(null, value, RegistryValueKind.String);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or SecurityException)
        {
            return false;
        }
    }

    public bool Delete(string key)
    {
        try
        {
            // Deleting a key that does not exist still returns true, and a key that has subkeys
            // throws InvalidOperationException, which is caught and reported as false.
            Registry.CurrentUser.DeleteSubKey(key, false);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or SecurityException or InvalidOperationException)
        {
            return false;
        }
    }
}
