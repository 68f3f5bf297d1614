/*
 * Hands work to Avalonia's UI thread from any thread.
 */
using Avalonia.Threading;

namespace Qualelia.App.Notifications;

internal static class UiThread
{
	internal static void Post(Action action) => Dispatcher.UIThread.Post(action);
}
