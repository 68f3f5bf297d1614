/*
 * Chooses the notification service by checking platforms in order: Windows from build 19041, a
 * bundled macOS app, then Linux with a session bus address; anything else gets a service that
 * shows nothing.
 */
using System;
using System.Runtime.Versioning;

namespace Qualelia.App.Notifications;

internal static class SystemNotifications
{
    internal static ISystemNotifications ForThisProcess()
    {
#if WINDOWS
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041))
        {
            return new WindowsNotifications("com.qualelia.app");
        }
#endif

        // Only a bundled app has the identity a grant attaches to
        if (OperatingSystem.IsMacOS() && MacNotifications.InBundle())
        {
            return new MacNotifications();
        }

        if (OperatingSystem.IsLinux())
        {
            var session = Tmds.DBus.Protocol.DBusAddress.Session;

            if (session != null)
            {
                return new LinuxNotifications(session);
            }
        }

        return new NoSystemNotifications();
    }
}
