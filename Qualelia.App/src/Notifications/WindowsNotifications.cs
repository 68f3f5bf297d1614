/*
 * Turns a notice into toast XML with ToastXml, shows it through a notifier for the stored app id,
 * and returns a Posted handle that can later withdraw that one toast. A notice without a prompt, a
 * notifier that is not enabled, or one of the caught platform exceptions all end in a null handle.
 * The first post per instance that gets past the enabled check clears the app's history before
 * showing anything. Shown toasts are kept in _live by tag until their handle removes them or the
 * instance is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Qualelia.App.Notifications;

/// <summary>Posts notices to the Windows toast centre under a fixed application user model id.</summary>
/// <remarks>
/// <para>A toast is addressed to an application by its application user model id.  The toast body
/// is built from the notice's fixed copy by <see cref="ToastXml"/>.</para>
/// <para>Each post asks a fresh notifier whether toasts are enabled and, if so, shows the toast
/// through that same notifier.  Platform failures make the post yield no handle.</para>
/// </remarks>
[SupportedOSPlatform("windows10.0.19041.0")]
internal sealed class WindowsNotifications : ISystemNotifications, IDisposable
{
    /// <summary>The application user model id every toast is filed under.</summary>
    internal const string AppId = "com.qualelia.app";

    /// <summary>The history grouping; identifiers are unique within one (application, group) pair.</summary>
    private const string _group = "qualelia";

    private readonly string _appId;

    /// <summary>Whether the toast history has already been cleared once.</summary>
    private bool _cleared;

    /// <summary>
    /// Toasts shown by this instance, keyed by their random tag with ordinal comparison;
    /// Posted.Remove and Dispose are what take entries out.
    /// </summary>
    private readonly ConcurrentDictionary<string, ToastNotification> _live = new(StringComparer.Ordinal);

    /// <summary>
    /// The id passed here, not AppId, is what showing, clearing history and removing toasts all
    /// use.
    /// </summary>
    internal WindowsNotifications(string appId) =>
        _appId = appId;

    /// <summary>Posts the toast; when it comes with its prompt, the press wakes the app.</summary>
    public Task<IPostedNotice?> PostAsync(SystemNotice notice, Action pressed)
    {
        ArgumentNullException.ThrowIfNull(notice);
        if (!notice.ComesWithPrompt)
        {
            return Task.FromResult<IPostedNotice?>(null);
        }

        ToastNotifier notifier;
        try
        {
            notifier = ToastNotificationManager.CreateToastNotifier(_appId);

            // Checked before anything is cleared or shown, so a disabled setting leaves the
            // existing history untouched.
            if (notifier.Setting != NotificationSetting.Enabled)
            {
                return Task.FromResult<IPostedNotice?>(null);
            }

            // Clear what earlier runs left behind, once per instance.
            if (!Interlocked.Exchange(ref _cleared, true))
            {
                ToastNotificationManager.History.Clear(_appId);
            }

            var document = new XmlDocument();
            document.LoadXml(ToastXml(notice));

            // Thirty-two hex digits without hyphens; this tag together with the fixed group is
            // what Remove later uses to find this toast in history.
            var tag = Guid.NewGuid().ToString("N");
            var toast = new ToastNotification(document)
            {
                Tag = tag,
                Group = _group,
                Priority = notice.TimeSensitive ? ToastNotificationPriority.High : ToastNotificationPriority.Default,
            };
            // The callback runs each time the toast is activated, whether through the body or the
            // action button, both of which are foreground activations.
            toast.Activated += (_, _) => pressed();
            // Recorded before Show, so if Show throws, the entry stays in _live even though no
            // handle is returned.
            _live[tag] = toast;

            notifier.Show(toast);
            IPostedNotice? handle = new Posted(this, tag);
            return Task.FromResult(handle);
        }
        catch (Exception x) when (x is COMException or UnauthorizedAccessException or ArgumentException)
        {
            return Task.FromResult<IPostedNotice?>(null);
        }
    }

    /// <summary>Drops the live set; the history this app posted stays filed.</summary>
    public void Dispose() => _live.Clear();

    /// <summary>The toast body: the notice's own fixed copy, built as XML rather than interpolated.</summary>
    internal static string ToastXml(SystemNotice notice)
    {
        ArgumentNullException.ThrowIfNull(notice);

        // XElement escapes the copy, so markup characters in the title, body or action label
        // arrive as plain text. For example, a time-sensitive notice gets scenario="urgent" on the
        // root here and, in PostAsync, High priority. Kind becomes the action's arguments string.
        var toast = new XElement("toast",
            new XAttribute("activationType", "foreground"),
            new XElement("visual", new XElement("binding", new XAttribute("template", "ToastGeneric"),
                new XElement("text", notice.Title),
                new XElement("text", notice.Body))),
            new XElement("actions",
                new XElement("action",
                    new XAttribute("content", notice.Action),
                    new XAttribute("arguments", notice.Kind),
                    new XAttribute("activationType", "foreground"))));
        if (notice.TimeSensitive)
        {
            toast.SetAttributeValue("scenario", "urgent");
        }
        // Single-line output, which LoadXml in PostAsync reads back into a platform XmlDocument.
        return toast.ToString(SaveOptions.DisableFormatting);
    }

    private sealed class Posted : IPostedNotice
    {
        private readonly WindowsNotifications _owner;
        private readonly string _tag;
        public Posted(WindowsNotifications owner, string tag)
        {
            _owner = owner;
            _tag = tag;
        }

        /// <summary>Withdraws this one notification, leaving the rest of the history alone.</summary>
        public void Remove()
        {
            // Dropped from the live set first, so this still happens when the history removal
            // below throws.
            _owner._live.TryRemove(_tag, out _);
            try
            {
                ToastNotificationManager.History.Remove(_tag, _group, _owner._appId);
            }
            catch (COMException)
            {
                // No history behind the toast: the withdrawal has no effect.
            }
        }
    }
}
