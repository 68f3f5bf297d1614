namespace Qualelia.App.Notifications;

// System notifications: the same notice that the window shows, raised on the desktop as well, so that
// an approval does not wait in silence for somebody looking elsewhere. Where the platform has no such
// service, or refuses one, nothing happens, and the in-window notice carries the request alone.
internal interface ISystemNotifications : IDisposable
{
	// Shows the notice, resolving to a handle by which it can be taken down once answered elsewhere.
	// No handle means the platform refused or is not there, and nothing will ever be pressable.
	Task<IPostedNotice> PostAsync(SystemNotice notice, Action pressed);

	// Asks, once, whether the application may notify at all. A driver whose platform has no
	// such question to ask keeps this default and does nothing.
	public void AskPermission()
	{
	}
}
