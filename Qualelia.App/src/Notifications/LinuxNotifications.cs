/*
 * Posts notices to the freedesktop notification daemon over a session-bus connection opened on
 * first use, and routes presses back to their callbacks. PostAsync connects under a semaphore,
 * checks that the server lists the actions capability, sends Notify, and records the returned id
 * with its callback in _live. The ActionInvoked watch looks that id up and runs the callback;
 * Posted.Remove drops the id and closes the notice. Bus, I/O and disposal failures become a null
 * handle.
 */
using System.Collections.Concurrent;
using Tmds.DBus.Protocol;

namespace Qualelia.App.Notifications;

// org.freedesktop.Notifications, reached directly over the session bus. A missing desktop service is
// not an error: posting simply resolves to no handle.
internal sealed class LinuxNotifications : ISystemNotifications
{
	private const string _service = "org.freedesktop.Notifications";
	private const string _path = "/org/freedesktop/Notifications";
	private const string _appName = "qualelia";
	private const string _desktopEntry = "com.qualelia.app";
	private const string _clickKey = "default";
	private const string _buttonKey = "press";
	private const byte _urgencyNormal = 1;
	private const byte _urgencyCritical = 2;
	private const int _serverDefaultExpiry = -1;

	/// <summary>
	/// The cast truncates to whole milliseconds; for example, a 90-second window becomes 90000.
	/// </summary>
	private static readonly int _requestExpiry =
		(int)Qualelia.Core.Approval.ApprovalLimits.Default.Window.TotalMilliseconds;

	private readonly string address;
	/// <summary>
	/// Single permit, so concurrent first posts share one connection instead of each opening its
	/// own.
	/// </summary>
	private readonly SemaphoreSlim _connecting = new(1, 1);

	// Notification id to the callback to run when it is pressed — the map is the whole of what
	// ActionInvoked needs to mean something.
	private readonly ConcurrentDictionary<uint, Action> _live = new();

	// The connection and the signal watch live for as long as the application does: a notification
	// pressed hours later must still be heard.
	private DBusConnection _connection;

	public LinuxNotifications(string address) => this.address = address;

	public async Task<IPostedNotice> PostAsync(SystemNotice notice, Action pressed)
	{
		ArgumentNullException.ThrowIfNull(notice);

		try
		{
			var connection = await ConnectedAsync().ConfigureAwait(false);

			// Without the actions capability a notification carries no button at all, and could not
			// be answered from the desktop.
			if (!Array.Exists(await CapabilitiesAsync(connection).ConfigureAwait(false), c =>
					StringComparer.Ordinal.Equals(c, "actions")))
			{
				return null;
			}

			var id = await NotifyAsync(connection, notice).ConfigureAwait(false);
			// Recorded only once the server has returned the id; a press that arrives before this
			// line finds no entry and is ignored.
			_live[id] = pressed;
			return new Posted(this, connection, id);
		}
		catch (Exception e) when (e is DBusExceptionBase or ObjectDisposedException or IOException)
		{
			// The in-window notice still carries the request.
			return null;
		}
	}

	public void Dispose()
	{
		// Clearing _live first means a signal arriving during disposal finds no callback.
		_live.Clear();
		_connection?.Dispose();
		_connection = null;
		_connecting.Dispose();
	}

	// Connected on first use, rather than at startup: a session without the notification service
	// still starts.
	private async Task<DBusConnection> ConnectedAsync()
	{
		await _connecting.WaitAsync().ConfigureAwait(false);
		try
		{
			if (_connection is { } connected)
			{
				return connected;
			}

			var made = new DBusConnection(address);
			try
			{
				await made.ConnectAsync().ConfigureAwait(false);
				// The watch is registered before the connection is published, so no notice is ever
				// posted on a connection that cannot hear presses.
				await made.WatchSignalAsync(
					_service,
					_path,
					_service,
					"ActionInvoked",
					(message, _) => message.GetBodyReader().ReadUInt32(),
					OnActionInvoked,
					ObserverFlags.None,
					emitOnCapturedContext: false).ConfigureAwait(false);
			}
			catch
			{
				// A half-set-up connection is disposed, and the failure reaches PostAsync, which
				// returns null; _connection stays null, so the next post retries from scratch.
				made.Dispose();
				throw;
			}

			_connection = made;
			return made;
		}
		finally
		{
			_connecting.Release();
		}
	}

	// A signal without a value means the watch has ended: the connection is dropped, and the next
	// notice makes the next attempt.
	private void OnActionInvoked(Notification<uint> signal)
	{
		if (!signal.HasValue)
		{
			// Only the shared reference is cleared; Posted handles keep the connection they were
			// created with.
			_connection = null;
			return;
		}

		// Ids already removed, or belonging to other applications' notices, have no entry and are
		// ignored.
		if (_live.TryGetValue(signal.Value, out var pressed))
		{
			pressed();
		}
	}

	private static Task<string[]> CapabilitiesAsync(DBusConnection connection)
	{
		using var message = connection.GetMessageWriter();
		message.WriteMethodCallHeader(_service, _path, _service, "GetCapabilities");
		return connection.CallMethodAsync(
			message.CreateMessage(), (m, _) => m.GetBodyReader().ReadArrayOfString());
	}

	// Notify, signature "susssasa{sv}i": id zero for a new notification, nothing replaced, no icon.
	// The action identifiers "default" and "press" come back in ActionInvoked; the desktop entry hint
	// lets the daemon associate the notice with the installed application.
	private static Task<uint> NotifyAsync(DBusConnection connection, SystemNotice notice)
	{
		using var message = connection.GetMessageWriter();
		message.WriteMethodCallHeader(_service, _path, _service, "Notify", "susssasa{sv}i");
		message.WriteString(_appName);
		message.WriteUInt32(0);
		message.WriteString(string.Empty);
		message.WriteString(notice.Title);
		message.WriteString(notice.Body);

		// Actions are key/label pairs: both the default click and the button show notice.Action,
		// and either runs the same callback because the watch reads only the notification id.
		message.WriteArray(new[] { _clickKey, notice.Action, _buttonKey, notice.Action });

		// Time-sensitive notices are marked critical and expire with the approval window; all others
		// leave the expiry to the server.
		var hints = message.WriteDictionaryStart();
		message.WriteDictionaryEntryStart();
		message.WriteString("urgency");
		message.WriteVariant(VariantValue.Byte(notice.TimeSensitive ? _urgencyCritical : _urgencyNormal));
		message.WriteDictionaryEntryStart();
		message.WriteString("desktop-entry");
		message.WriteVariant(VariantValue.String(_desktopEntry));
		message.WriteDictionaryEnd(hints);

		message.WriteInt32(notice.TimeSensitive ? _requestExpiry : _serverDefaultExpiry);
		return connection.CallMethodAsync(message.CreateMessage(), (m, _) => m.GetBodyReader().ReadUInt32());
	}

	private sealed class Posted : IPostedNotice
	{
		private readonly LinuxNotifications owner;
		private readonly DBusConnection connection;
		private readonly uint id;

		public Posted(LinuxNotifications owner, DBusConnection connection, uint id)
		{
			this.owner = owner;
			// Keeps the connection used at post time, so the close goes out on it even after the
			// owner drops or replaces _connection.
			this.connection = connection;
			this.id = id;
		}

		// Sent one-way: no reply is awaited for CloseNotification.
		public void Remove()
		{
			// Dropped from _live first, so a press racing with the close no longer runs the
			// callback, even if sending fails.
			owner._live.TryRemove(id, out _);
			try
			{
				using var message = connection.GetMessageWriter();
				message.WriteMethodCallHeader(
					_service, _path, _service, "CloseNotification", "u", MessageFlags.NoReplyExpected);
				message.WriteUInt32(id);
				connection.TrySendMessage(message.CreateMessage());
			}
			catch (ObjectDisposedException)
			{
				// The connection is already gone, and the notification with it.
			}
		}
	}
}
