/*
 * Fallback driver that never posts: PostAsync returns an already-completed null handle, and
 * Dispose has nothing to release.
 */
namespace Qualelia.App.Notifications;

// Used where there is no notification service: every notice resolves to no handle, and the in-window
// notice therefore carries the request.
internal sealed class NoSystemNotifications : ISystemNotifications
{
	public Task<IPostedNotice> PostAsync(SystemNotice notice, Action pressed) =>
		Task.FromResult<IPostedNotice>(null);

	public void Dispose()
	{
	}
}
