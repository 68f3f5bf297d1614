/*
 * Forwards the first-run permission ask to the notification driver, at most once: Offer asks only
 * on the first call made while promptWaits reports false.
 */
namespace Qualelia.App.Notifications;

// The first-run request for permission to notify, made once and only when no other prompt is waiting.
internal sealed class CalmPermission
{
	private readonly ISystemNotifications notifications;

	// True while another prompt is still waiting for an answer.
	private readonly Func<bool> promptWaits;
	private bool _asked;

	// promptWaits is true while the idle prompt is still unanswered: the permission request waits
	// rather than stacking a second prompt on top of it.
	public CalmPermission(ISystemNotifications notifications, Func<bool> promptWaits)
	{
		this.notifications = notifications;
		this.promptWaits = promptWaits;
	}

	// Asks at most once; does nothing if the ask has already been made or another prompt is waiting.
	// How a denial is remembered is the driver's concern.
	internal void Offer()
	{
		// A call turned away because another prompt waits leaves _asked false, so a later Offer
		// can still ask.
		if (_asked || promptWaits())
		{
			return;
		}

		// Set before asking, so even a throwing or re-entrant AskPermission never asks twice.
		_asked = true;
		notifications.AskPermission();
	}
}
