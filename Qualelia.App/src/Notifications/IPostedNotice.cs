/*
 * The handle a notification driver gives back for a notice it posted, by which the notice is taken
 * down once it is answered elsewhere.
 */
namespace Qualelia.App.Notifications;

internal interface IPostedNotice
{
	void Remove();
}
