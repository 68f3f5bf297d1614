/*
 * Turns requests for a locked vault into at most one notice per locked stretch. Listen works out
 * which endpoint names are wanted from the listed sessions, the screen's selected path and the
 * settings file. It opens a LockedAppEndpoint for each new name and disposes those no longer
 * wanted. A request posts Tell, which raises one system notification and starts FallBackAsync; if
 * the notification is not accepted in time, it is removed and a LockedNoticeWindow is shown
 * instead. Accepting either one calls Open. Every handler posts its work to the UI thread, which
 * is where the shared fields are read and changed.
 */
using Avalonia.Controls;
using Qualelia.App.Notifications;
using Qualelia.App.ViewModels;
using Qualelia.App.Views;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.Ownership;
using Qualelia.Core.Settings;
using System.ComponentModel;
using System.IO;

namespace Qualelia.App.Session;

/// <summary>
///     Listens for requests to open a locked vault and tells the person about them, first through a system notification and otherwise
///     through a fallback window. What is listened for follows Qualelia's vaults opening, locking and changing, the unlock screen's chosen
///     place, and the settings file naming the chosen vault.
/// </summary>
internal sealed class LockedNotice : IDisposable
{
    /// <summary>
    ///     How long the system notification may go unanswered before the window appears instead.
    /// </summary>
    private static readonly TimeSpan _systemAnswers = TimeSpan.FromSeconds(5);

    /// <summary>
    ///     How often the settings file is looked at where the machine would not say the file moved.
    /// </summary>
    private static readonly TimeSpan _choicePoll = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Source of the Opened, Locked and PlacesChanged events and of the listed, unlocked and
    /// in-view sessions that every decision here reads.
    /// </summary>
    private readonly OpenVaults _vaults;
    /// <summary>
    /// Brings the app forward; Open calls it after any offer is made and before quick unlock is
    /// asked for.
    /// </summary>
    private readonly Action _open;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Handed to each endpoint as it starts listening; what it is told is up to LockedAppEndpoint.
    /// </summary>
    private readonly Action<string> _unreachable;
    /// <summary>
    /// Optional; told about any exception from showing the fallback window, tagged
    /// LockedNotice.Show.
    /// </summary>
    private readonly Action<Exception, string>? _unexpected;
    private readonly ISystemNotifications _notifications;
    /// <summary>
    /// Called with the settings file's directory and file name, and defaults to a plain
    /// FileSystemWatcher on them.
    /// </summary>
    private readonly Func<string, string, FileSystemWatcher> _watch;

    /// <summary>
    /// Maps each endpoint name to the endpoint held for it; its ordinal keys match the dictionary
    /// Wanted builds, so the two compare name for name.
    /// </summary>
    private readonly Dictionary<string, LockedAppEndpoint> _listening = new(StringComparer.Ordinal);

    /// <summary>
    ///     Watches the settings file for the chosen vault while nothing is unlocked.
    /// </summary>
    private FileSystemWatcher? _choiceWatcher;

    /// <summary>
    ///     Looks at the settings file every few seconds where the watcher could not be set up or stopped working.
    /// </summary>
    private ITimer? _choicePoller;

    /// <summary>
    ///     The unlock screen whose chosen place is listened for.
    /// </summary>
    private UnlockViewModel? _screen;

    /// <summary>
    /// The notification currently raised. ShowWindow acts only while its notice is still this one,
    /// so a newer notice or a take-down turns an older fallback into nothing.
    /// </summary>
    private RaisedNotice? _raised;
    /// <summary>
    /// Set once Tell raises a notice so that later requests are ignored; cleared when a vault opens
    /// or a new all-locked stretch begins.
    /// </summary>
    private bool _told;

    /// <summary>
    ///     Whether the last listening set was taken at a moment when nothing was open - so the next one is a new session, which earns a new notice.
    /// </summary>
    private bool _allLocked;
    private bool _disposed;

    /// <summary>
    /// Vault events are hooked at once, but nothing is listened for until Watch supplies a screen,
    /// because Listen returns while _screen is null.
    /// </summary>
    internal LockedNotice(
        OpenVaults vaults,
        Action open,
        TimeProvider clock,
        Action<string> unreachable,
        Action<Exception, string>? unexpected = null,
        ISystemNotifications? notifications = null,
        Func<string, string, FileSystemWatcher>? watch = null)
    {
        ArgumentNullException.ThrowIfNull(vaults);
        ArgumentNullException.ThrowIfNull(open);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(unreachable);
        _vaults = vaults;
        _open = open;
        _clock = clock;
        _unreachable = unreachable;
        _unexpected = unexpected;
        _notifications = notifications ?? new NoSystemNotifications();
        _watch = watch ?? ((directory, file) => new FileSystemWatcher(directory, file));

        _vaults.Opened += OnOpened;
        _vaults.Locked += OnLocked;
        _vaults.PlacesChanged += OnPlacesChanged;
    }

    /// <summary>
    ///     Raised once the fallback window is standing.
    /// </summary>
    internal event EventHandler<Window>? Shown;

    /// <summary>
    ///     The fallback window, when one is standing.
    /// </summary>
    internal LockedNoticeWindow? Showing { get; private set; }

    /// <summary>
    ///     Starts following <paramref name="screen" />'s chosen place and listens for what is wanted from then on. Safe to call again with
    ///     the same view model.
    /// </summary>
    internal void Watch(UnlockViewModel screen)
    {
        ArgumentNullException.ThrowIfNull(screen);
        // After Dispose, Watch returns here, so no handler is hooked back onto a screen.
        if (_disposed)
        {
            return;
        }

        // Changing screens unhooks the old one first, so only one screen's SelectedPath drives
        // Listen; passing the same screen again only re-runs Listen.
        if (!ReferenceEquals(_screen, screen))
        {
            if (_screen is not null)
            {
                _screen.PropertyChanged -= OnScreenChanged;
            }

            _screen = screen;
            screen.PropertyChanged += OnScreenChanged;
        }

        Listen();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _vaults.Opened -= OnOpened;
        _vaults.Locked -= OnLocked;
        _vaults.PlacesChanged -= OnPlacesChanged;
        if (_screen is not null)
        {
            _screen.PropertyChanged -= OnScreenChanged;
            _screen = null;
        }

        Stop();
    }

    /// <summary>
    ///     A vault opened, so what stands no longer describes it and what is still waiting is asked again.
    /// </summary>
    private void OnOpened(object? sender, EventArgs e) => UiThread.Post(Unlocked);

    /// <summary>
    ///     A vault closed, so listening for it goes back on.
    /// </summary>
    private void OnLocked(object? sender, VaultLockReason e) => UiThread.Post(Listen);

    /// <summary>
    ///     The open places changed, so asking is off or back on where it had things to ask for.
    /// </summary>
    private void OnPlacesChanged(object? sender, EventArgs e) => UiThread.Post(Listen);

    /// <summary>
    ///     Received whenever the machine believes the settings file changed.
    /// </summary>
    private void OnChoiceChanged(object? sender, FileSystemEventArgs e) => UiThread.Post(Listen);

    /// <summary>
    ///     The watch on the settings file could not go on, so the poll takes over.
    /// </summary>
    private void OnChoiceWatchFailed(object? sender, ErrorEventArgs e) =>
        UiThread.Post(() =>
        {
            // An error from a watcher that was already replaced or disposed is ignored, so it
            // cannot tear down the current watcher or start a needless poll.
            if (!ReferenceEquals(sender, _choiceWatcher))
            {
                return;
            }

            // PollChoice disposes the failed watcher and starts the timer; Listen then rereads the
            // settings file at once instead of waiting one poll interval.
            PollChoice();
            Listen();
        });

    /// <summary>
    ///     The chosen place was picked in this window, so listening follows it.
    /// </summary>
    private void OnScreenChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UnlockViewModel.SelectedPath))
        {
            Listen();
        }
    }

    /// <summary>
    ///     Takes any standing notice down once a vault opens, and starts being told again from now.
    /// </summary>
    private void Unlocked()
    {
        TakeNoticeDown();
        // Cleared so that the first request after a vault opens may notify again.
        _told = false;
        Listen();
    }

    /// <summary>
    ///     Holds an endpoint for every locked place and, while nothing is unlocked, for the chosen places too; endpoints no longer wanted are
    ///     let go.
    /// </summary>
    private void Listen()
    {
        if (_disposed || _screen is null)
        {
            return;
        }

        var allLocked = AllLocked;
        // Example: with one vault unlocked, _allLocked is false; when that vault locks, allLocked
        // becomes true and _told resets, so the next request may notify. If a notification or
        // window is still standing, the reset is skipped so that a second notice cannot stack on
        // it.
        if (allLocked && !_allLocked && _raised is null && Showing is null)
        {
            _told = false;
        }

        // Remembered so that the reset above happens only on the step into all-locked, not on
        // every Listen while it lasts.
        _allLocked = allLocked;
        // The settings file is watched only while nothing is unlocked, which is the only time
        // Wanted reads it.
        if (allLocked)
        {
            WatchChoice();
        }
        else
        {
            StopWatchingChoice();
        }

        var wanted = Wanted();
        // ToList copies the stale names first, because removing from _listening while enumerating
        // it would throw.
        foreach (var (name, _) in _listening.Where(listening => !wanted.ContainsKey(listening.Key)).ToList())
        {
            _listening[name].Dispose();
            _ = _listening.Remove(name);
        }

        // Only names not yet held get an endpoint, so repeated Listen calls keep the existing
        // endpoints. Each endpoint's callback posts Tell with the name and path captured here.
        foreach (var (name, vault) in wanted.Where(want => !_listening.ContainsKey(want.Key)))
        {
            _listening[name] = LockedAppEndpoint.Listen(name, () => UiThread.Post(() => Tell(name, vault)), _unreachable);
        }
    }

    /// <summary>
    ///     The endpoints this notice should hold, each naming the place it gets asked for under.
    /// </summary>
    private Dictionary<string, string> Wanted()
    {
        // Every listed session that is not unlocked contributes its path.
        IEnumerable<string> wanted = _vaults.Listed.Where(open => !open.Session.IsUnlocked).Select(open => _vaults.PathOf(open.Session));
        if (AllLocked)
        {
            // The two Prepend calls put the screen's selected path first and the settings file's
            // choice second. Because TryAdd keeps the first path it sees per endpoint, the
            // screen's path wins when both give the same endpoint name.
            wanted = wanted.Prepend(ChosenVault.Read(Home)).Prepend(_screen?.SelectedPath);
        }

        var endpoints = new Dictionary<string, string>(StringComparer.Ordinal);
        // OfType drops null paths, such as a missing screen or an empty selection, before any
        // endpoint name is made.
        foreach (var vault in wanted.OfType<string>())
        {
            _ = endpoints.TryAdd(EndpointFor(vault), vault);
        }

        return endpoints;
    }

    /// <summary>
    ///     Nothing is unlocked - the only time the chosen places are listened for.
    /// </summary>
    private bool AllLocked => _vaults.Unlocked.Count is 0;

    /// <summary>
    ///     The folder the chosen place is read from.
    /// </summary>
    private string Home => _vaults.InView.Session.Home;

    /// <summary>
    ///     Watches the settings file for a place chosen elsewhere, falling back to polling where the watcher cannot be set up.
    /// </summary>
    private void WatchChoice()
    {
        // Returns when a watcher or the poller already runs, so repeated Listen calls keep a
        // single mechanism.
        if (_choiceWatcher is not null || _choicePoller is not null)
        {
            return;
        }

        var settings = QualeliaHome.SettingsPath(Home);
        try
        {
            _choiceWatcher = _watch(Path.GetDirectoryName(settings)!, Path.GetFileName(settings));
            _choiceWatcher.Changed += OnChoiceChanged;
            _choiceWatcher.Created += OnChoiceChanged;
            _choiceWatcher.Deleted += OnChoiceChanged;
            _choiceWatcher.Renamed += OnChoiceChanged;
            _choiceWatcher.Error += OnChoiceWatchFailed;
            // Enabled only after every handler is attached, so no event arrives before its handler
            // is in place.
            _choiceWatcher.EnableRaisingEvents = true;
        }
        catch (Exception exception) when (exception is ArgumentException or IOException or UnauthorizedAccessException)
        {
            // Only these setup errors switch to polling; any other exception passes out of Listen.
            PollChoice();
        }
    }

    /// <summary>
    ///     Drops the watcher and asks again every few seconds instead.
    /// </summary>
    private void PollChoice()
    {
        _choiceWatcher?.Dispose();
        _choiceWatcher = null;
        // The ??= keeps an existing timer, so a second failure does not start a second poll. The
        // timer first fires after one interval, then every interval, and each tick posts Listen.
        _choicePoller ??= _clock.CreateTimer(_ => UiThread.Post(Listen), state: null, _choicePoll, _choicePoll);
    }

    /// <summary>
    ///     Where the chosen place is no longer waited for - once one is open, or the notice stops being told about places at all.
    /// </summary>
    private void StopWatchingChoice()
    {
        _choiceWatcher?.Dispose();
        _choiceWatcher = null;
        _choicePoller?.Dispose();
        _choicePoller = null;
    }

    /// <summary>
    ///     Raises the system notification once for a request on a still wanted endpoint, and falls back to the window where the system does
    ///     not answer within <see cref="_systemAnswers" />.
    /// </summary>
    private void Tell(string name, string vault)
    {
        // The post may run after Listen has changed things, so a request is dropped when a notice
        // was already raised, after Dispose, or when its endpoint has since been let go or is no
        // longer wanted.
        if (_told || _disposed || !_listening.ContainsKey(name) || !Wanted().ContainsKey(name))
        {
            return;
        }

        _told = true;
        // Accepting the notification opens the vault this particular request was for.
        var raised = RaisedNotice.Raise(_notifications, SystemNotice.VaultLocked, () => Open(name, vault));
        _raised = raised;
        // Not awaited; the fallback runs on its own and posts back to the UI thread.
        _ = FallBackAsync(raised, name, vault);
    }

    private async Task FallBackAsync(RaisedNotice raised, string name, string vault)
    {
        // ConfigureAwait(false) lets the continuation leave the UI thread, which is why the window
        // is made only through UiThread.Post.
        if (!await raised.AcceptedWithinAsync(_systemAnswers, _clock).ConfigureAwait(false))
        {
            raised.Remove();
            UiThread.Post(() => ShowWindow(raised, name, vault));
        }
    }

    /// <summary>
    ///     Shows the fallback window, where the notification it stands in for is still the current one and its place is still wanted.
    /// </summary>
    private void ShowWindow(RaisedNotice raised, string name, string vault)
    {
        // A fallback for a notice that was already opened, replaced or taken down finds _raised
        // changed and stops here.
        if (!ReferenceEquals(_raised, raised) || _disposed)
        {
            return;
        }

        // Cleared before the wanted check, so the notice counts as handled even when no window
        // follows.
        _raised = null;
        if (!Wanted().ContainsKey(name))
        {
            return;
        }

        try
        {
            var notice = new LockedNoticeWindow(Path.GetFileName(vault), () => Open(name, vault), _clock);
            // Showing is cleared only while this window is still the recorded one, so an older
            // window closing cannot clear a newer one.
            notice.Closed += (_, _) =>
            {
                if (ReferenceEquals(Showing, notice))
                {
                    Showing = null;
                }
            };
            notice.Show();
            // Set after Show, so if Show throws, Showing keeps its earlier value and the exception
            // goes to _unexpected.
            Showing = notice;
            Shown?.Invoke(this, notice);
        }
        catch (Exception exception)
        {
            _unexpected?.Invoke(exception, CrashReporting.LockedNoticeSite);
        }
    }

    private void Open(string name, string vault)
    {
        // Removing the notification here means a pending fallback finds _raised changed and shows
        // no window.
        _raised?.Remove();
        _raised = null;
        // Example: nothing is unlocked, the screen shows vault A and the request came for vault B.
        // B's endpoint name differs from A's, so B is offered before the app is brought forward.
        if (AllLocked)
        {
            var screen = _screen;
            if (screen?.SelectedPath is not { } selected || EndpointFor(selected) != name)
            {
                // The screen's chosen place is not the one asked for, so the asked-for vault is offered instead.
                screen?.Offer(vault);
            }
        }

        _open();
        // Checked again after _open, and quick unlock is asked for only while nothing is unlocked.
        if (AllLocked)
        {
            _screen?.AskQuickUnlockAtOnce();
        }
    }

    /// <summary>
    ///     Quit: taken down and let go, so a notice never outlives Qualelia.
    /// </summary>
    private void Stop()
    {
        // Reached only from Dispose; the notice comes down first, then the settings watch, and
        // then every endpoint is let go.
        TakeNoticeDown();
        StopWatchingChoice();
        foreach (var listener in _listening.Values)
        {
            listener.Dispose();
        }

        _listening.Clear();
    }

    /// <summary>
    ///     Takes anything standing down, without the endpoints.
    /// </summary>
    private void TakeNoticeDown()
    {
        _raised?.Remove();
        _raised = null;
        // Closing the window runs its Closed handler, which clears Showing.
        Showing?.Close();
    }

    /// <summary>
    /// Two paths that give the same VaultIdentity map to one name, and Wanted's TryAdd folds them
    /// into a single entry.
    /// </summary>
    private string EndpointFor(string vault) => LockedAppEndpoint.NameFor(VaultIdentity.Of(Home, vault));
}
