/*
 * Stores and sends crash reports only while the saved preference is true and the agreed terms
 * match the version this build carries. Start, Agree and SetSending all pass through Apply. When
 * reporting is on, Apply marks the run as running and starts a background CrashSender. When it is
 * off, Apply stops the sender and clears the outbox once the user has said no. Hook subscribes to
 * the process-wide unhandled and unobserved-task events, which feed Crash and Keep. Exceptions
 * already reported through Crash or Unexpected are remembered weakly, so the unobserved-task
 * handler skips them, and one lock serializes hooking, applying and disposing.
 */
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using Qualelia.App.Navigation;
using Qualelia.Core;
using Qualelia.Core.Audit;
using Qualelia.Core.CrashReports;
using Qualelia.Core.Settings;
using Qualelia.Core.Terms;

namespace Qualelia.App;

/// <summary>
/// The desktop app's crash reports: it catches an exception that stops the app, or that
/// the task scheduler finds nobody awaited, turns it into a report of where it stopped and
/// which version, and sends that to QualeLia while the preference is on and discards it
/// once it is turned off. The building of a report never lets a failure reach the user.
/// </summary>
internal sealed class CrashReporting : IDisposable
{
    /// <summary>The metadata key the packaged app's endpoint rides on.</summary>
    internal const string EndpointMetadata = "QualeliaCrashEndpoint";

    /// <summary>The site of a failure that stopped a locked reminder from appearing.</summary>
    internal const string LockedNoticeSite = "LockedNotice.Show";

    /// <summary>The site of a failure while the approval window was on its way up.</summary>
    internal const string PromptSite = "WindowApprovalChannel.Show";

    /// <summary>The site of a failure while Windows Hello approved a reveal.</summary>
    internal const string WindowsHelloSite = "WindowsHello.Sign";

    /// <summary>The site of a failure while Touch ID approved a reveal.</summary>
    internal const string TouchIdSite = "TouchId.Keychain";

    /// <summary>
    /// The site of a failure while the account owner recorded an agent decision.
    /// </summary>
    internal const string OwnerSite = "SessionAuthority.Decided";
    private readonly DesktopPreferences _preferences;
    private readonly CrashOutbox _outbox;
    private readonly TimeProvider _clock;
    /// <summary>
    /// A raw clock timestamp, so Context can report time since construction through GetElapsedTime
    /// instead of subtracting wall-clock readings.
    /// </summary>
    private readonly long _started;
    /// <summary>
    /// Called only when sending starts, so each start gets a fresh handler, which StopSending
    /// disposes.
    /// </summary>
    private readonly Func<HttpMessageHandler> _transport;
    /// <summary>
    /// An agreement counts only when the saved TermsAgreed equals this string exactly, so a build
    /// carrying newer terms reads an older agreement as no agreement and stops sending until the
    /// user agrees again.
    /// </summary>
    private readonly string _terms;
    /// <summary>
    /// Hook, Apply and Dispose take this lock, so a sender cannot be started after Dispose has run.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Keys are held weakly, so remembering an exception does not keep it alive; only the presence
    /// of a key is ever tested, and the stored value is never read.
    /// </summary>
    private readonly ConditionalWeakTable<Exception, object> _reported = [];
    /// <summary>
    /// The handler and the token source are set together by StartSending and cleared together by
    /// StopSending; with no Endpoint both stay null.
    /// </summary>
    private HttpMessageHandler? _handler;
    private CancellationTokenSource? _sending;
    /// <summary>
    /// Written by the UI and read by crash handlers on whatever thread raised them, which is why
    /// the property uses volatile reads and writes.
    /// </summary>
    private string? _screen;
    private bool _hooked;
    private bool _disposed;

    /// <summary>Watch the app's crashes, keeping reports under the QualeLia home.</summary>
    /// <param name="home">The QualeLia home the reports are kept beneath.</param>
    /// <param name="preferences">The preference a report is gated on.</param>
    /// <param name="endpoint">The destination a sent report is <see langword="POST"/>ed to; <see langword="null"/> sends nothing.</param>
    /// <param name="clock">The time a report is stamped with.</param>
    /// <param name="transport">The transport a report travels over; reaches the internet by default.</param>
    /// <param name="terms">The version of the terms a report records against; the carried terms by default.</param>
    internal CrashReporting(string home, DesktopPreferences preferences, Uri? endpoint,
        TimeProvider? clock = null, Func<HttpMessageHandler>? transport = null, string? terms = null)
    {
        ArgumentNullException.ThrowIfNull(preferences);
        _preferences = preferences;
        _clock = clock ?? TimeProvider.System;
        _outbox = new CrashOutbox(QualeliaHome.CrashReportsPath(home), _clock);
        _started = _clock.GetTimestamp();
        _transport = transport ?? CrashSender.CreateTransport;
        _terms = terms ?? TermsOfUse.Carried.Version;
        Endpoint = endpoint;
    }

    /// <summary>Join the crash reporting this process runs under.</summary>
    /// <param name="home">The QualeLia home the reports are kept beneath.</param>
    /// <param name="preferences">The preference a report is gated on.</param>
    internal static CrashReporting ForThisProcess(string home, DesktopPreferences preferences) => new(
        home,
        preferences,
        EndpointFor(Environment.GetEnvironmentVariable("QUALELIA_CRASH_URL"), PackagedEndpoint(typeof(CrashReporting).Assembly)));

    /// <summary>Where sent reports are delivered; <see langword="null"/> keeps them only on this machine.</summary>
    internal Uri? Endpoint { get; }

    /// <summary>The folder the reports are kept in, for <c>diagnostics</c>.</summary>
    internal string Folder => _outbox.Folder;

    /// <summary>Whether reports are sent right now.</summary>
    internal bool IsOn => IsSending(_preferences.Current, _terms);

    /// <summary>Whether the terms that carry this build have been agreed to.</summary>
    internal bool HasAgreed => _preferences.Current.TermsAgreed == _terms;

    /// <summary>The tab the user is looking at, locally, so a crash names its place without the app's contents.</summary>
    internal string? Screen
    {
        get => Volatile.Read(ref _screen);
        set => Volatile.Write(ref _screen, value);
    }

    /// <summary>
    /// Where this process's reports are sent, given the environment override and the
    /// endpoint the package carries. An override that cannot be resolved sends nothing.
    /// </summary>
    /// <param name="fromEnvironment">The endpoint the environment named, or <see langword="null"/>.</param>
    /// <param name="packaged">The endpoint the package carries, or <see langword="null"/>.</param>
    internal static Uri? EndpointFor(string? fromEnvironment, Uri? packaged)
    {
        if (!string.IsNullOrEmpty(fromEnvironment))
        {
            // A non-empty environment value always decides. For example, a QUALELIA_CRASH_URL that
            // fails to resolve gives null, and the packaged endpoint is not tried as a fallback;
            // only an empty or unset value falls through to it.
            return CrashSender.TryResolveEndpoint(fromEnvironment, out Uri? uri) ? uri : null;
        }
        return packaged;
    }

    /// <summary>The endpoint a package carries, when it carries QualeLia's own.</summary>
    /// <param name="assembly">The assembly the package's metadata is read from.</param>
    internal static Uri? PackagedEndpoint(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        string? value = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(metadata => metadata.Key == EndpointMetadata)?.Value;
        // The packaged metadata can only switch on the built-in destination. Its value must match
        // CrashSender.QualeliaApi by AbsoluteUri, and the constant is returned rather than the
        // parsed Uri; any other value, or no metadata, gives null.
        return Uri.TryCreate(value, UriKind.Absolute, out Uri? uri) && uri.AbsoluteUri == CrashSender.QualeliaApi.AbsoluteUri
            ? CrashSender.QualeliaApi
            : null;
    }

    /// <summary>Whether reports could be sent under these settings and these terms.</summary>
    /// <param name="settings">The settings read.</param>
    /// <param name="terms">The carried version of the terms.</param>
    internal static bool IsSending(AppSettings settings, string terms)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // Comparing with true makes both an unanswered (null) and a false setting mean off, and an
        // agreement to an older terms version also means off.
        return settings.SendCrashReports == true && settings.TermsAgreed == terms;
    }

    /// <summary>
    /// The shape of the screen a tab shows, which is all a crash may say about what was
    /// on it; every tab has its own name and anything else is other.
    /// </summary>
    /// <param name="kind">The tab the user is looking at.</param>
    internal static string ScreenOf(DestinationKind kind) => kind switch
    {
        DestinationKind.Entries => "items",
        DestinationKind.EnvSets => "projects",
        DestinationKind.AgentActivity => "agents",
        DestinationKind.Log => "activity",
        DestinationKind.Settings => "settings",
        DestinationKind.Recommendations => "recommendations",
        DestinationKind.Trash => "trash",
        DestinationKind.Sharing => "share-links",
        DestinationKind.Tokens => "scoped-tokens",
        DestinationKind.Diagnostics => "diagnostics",
        _ => "other"
    };

    /// <summary>The user's answer on the terms screen: keep crash reports <paramref name="send"/> after reading the terms this build carries.</summary>
    /// <param name="send">Whether crashes are sent to QualeLia.</param>
    internal bool Agree(bool send)
    {
        // Record applies the change to memory and to the file as it reads now, so a CLI edit made
        // since startup survives; the return value reports only whether the file was written.
        bool saved = _preferences.Record(settings => settings with
        {
            SendCrashReports = send,
            TermsAgreed = _terms
        });
        // Agreeing is the point where a previous run that ended unrecorded is judged, since
        // sending may only now have become allowed.
        Apply(takeEnded: true);
        return saved;
    }

    /// <summary>Set whether crash reports are sent, from <c>diagnostics</c>; turning it off discards the reports already kept.</summary>
    /// <param name="send">Whether crashes are sent to QualeLia.</param>
    internal bool SetSending(bool send)
    {
        // Update re-reads the file, keeps the fields other apps own, and replaces Current even if
        // the save fails, so Apply acts on the new choice either way.
        bool saved = _preferences.Update(_preferences.Current with { SendCrashReports = send });
        // Turning sending off here makes Apply clear the kept reports, because SendCrashReports is
        // now false; no ended run is taken, since that happens only at Start or Agree.
        Apply(takeEnded: false);
        return saved;
    }

    /// <summary>Start sending if the preference allows it, and keep the report of a run that ended unrecorded.</summary>
    internal void Start() => Apply(takeEnded: true);

    /// <summary>Take this process's unhandled exceptions and unobserved task exceptions.</summary>
    internal void Hook()
    {
        using (_gate.EnterScope())
        {
            // A second Hook, or one after Dispose, subscribes nothing, so each event reaches these
            // handlers at most once.
            if (_hooked || _disposed)
            {
                return;
            }
            _hooked = true;
            // Both events are process-wide, so these subscriptions keep this instance reachable
            // until Dispose removes them.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandled;
            TaskScheduler.UnobservedTaskException += OnUnobserved;
        }
    }

    /// <summary>Keep a report of an exception the desktop app could not carry past.</summary>
    /// <param name="exception">The exception as the app caught it.</param>
    internal bool Crash(Exception exception)
    {
        // The exception is remembered even when reporting is off and before the report is built,
        // so an unobserved-task event carrying it is later marked observed instead of being
        // reported a second time.
        Remember(exception);
        return Keep(() => CrashScrubber.Crash(exception, Context()));
    }

    /// <summary>
    /// Keep a report of a failure the desktop app swallowed to keep running, naming the
    /// site it occurred at so <c>crashes show</c> can say what was lost.
    /// </summary>
    /// <param name="exception">The exception as the app caught it.</param>
    /// <param name="site">Where the app's own code threw.</param>
    internal void Unexpected(Exception exception, string site)
    {
        Remember(exception);
        Keep(() => CrashScrubber.Unexpected(exception, site, Context()));
    }

    /// <summary>The kept reports, oldest first.</summary>
    internal IReadOnlyList<CrashReport> Waiting() => _outbox.Waiting();

    /// <summary>Discard a kept report, whether or not it was sent; the answer is whether one was there.</summary>
    /// <param name="report">The report to discard.</param>
    internal bool Delete(CrashReport report) => _outbox.Remove(report);

    /// <inheritdoc />
    public void Dispose()
    {
        using (_gate.EnterScope())
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_hooked)
            {
                AppDomain.CurrentDomain.UnhandledException -= OnUnhandled;
                TaskScheduler.UnobservedTaskException -= OnUnobserved;
            }
            // The sender is cancelled and disposed while the lock is held, so no Apply can restart
            // it in between.
            StopSending();
            // The mark is cleared under the same condition in which Apply set it, recording a
            // normal close so the next Start does not take this run as one that ended unrecorded.
            if (IsOn)
            {
                _outbox.ClearRunning();
            }
        }
    }

    /// <summary>Start or stop sending to match the preference, leaving each kept report where its recording put it.</summary>
    /// <param name="takeEnded">Whether a run that ended unrecorded is judged now; starting and agreeing judge one, while setting crash reports only starts or stops sending.</param>
    private void Apply(bool takeEnded)
    {
        using (_gate.EnterScope())
        {
            if (_disposed)
            {
                return;
            }
            if (IsOn)
            {
                if (takeEnded)
                {
                    // TakeEndedRun returns the report of an earlier run that never cleared its
                    // running mark, if there is one; adding it to the outbox queues it like any
                    // new crash.
                    CrashReport? ended = _outbox.TakeEndedRun();
                    if (ended is not null)
                    {
                        _outbox.Add(ended);
                    }
                }
                // The mark is set before the sender starts; it stays behind if this process ends
                // without Dispose or a terminating-crash handler clearing it.
                _outbox.MarkRunning();
                StartSending();
            }
            else
            {
                StopSending();
                // Only a user who has answered turns them off, and off discards what they
                // had not sent; an unanswered setting leaves the folder as it is.
                if (_preferences.Current.SendCrashReports is false)
                {
                    _outbox.Clear();
                }
            }
        }
    }

    private void StartSending()
    {
        // With no Endpoint nothing is sent, but Keep still stores reports locally, because Keep
        // checks only IsOn. A sender that is already running is left alone.
        if (_sending is not null || Endpoint is not { } endpoint)
        {
            return;
        }
        _handler = _transport();
        _sending = new CancellationTokenSource();
        // The returned task is neither awaited nor kept; the only handle on the sender is the
        // token that StopSending cancels.
        new CrashSender(_handler, endpoint, _outbox, _clock).RunAsync(_sending.Token);
    }

    private void StopSending()
    {
        // The token is cancelled before the handler is disposed. When nothing is running, every
        // step here does nothing.
        _sending?.Cancel();
        _sending?.Dispose();
        _sending = null;
        _handler?.Dispose();
        _handler = null;
    }

    /// <summary>Keep a report when reports are being sent, and never let one touch the app and the handler around it.</summary>
    /// <param name="report">Builds the report to keep; built only when reports are being sent.</param>
    private bool Keep(Func<CrashReport> report)
    {
        // Checked before the builder is invoked, so no scrubbing work happens while reporting is
        // off.
        if (!IsOn)
        {
            return false;
        }
        try
        {
            return _outbox.Add(report());
        }
        catch
        {
            // A failure in building or storing a report says nothing worth reporting and
            // means nothing to the user; the crash stands on its own.
            return false;
        }
    }

    /// <summary>
    /// Captures wall-clock time, time since construction and the screen label; for example, a crash
    /// 90 seconds after construction records an elapsed time of 1:30.
    /// </summary>
    private CrashContext Context() => new(_clock.GetUtcNow(), _clock.GetElapsedTime(_started), Screen);

    internal void OnUnhandled(object? sender, UnhandledExceptionEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        // The mark is cleared only when a report was actually stored and the runtime is
        // terminating; the stored report already covers this run, so the next Start does not add a
        // second one for it as an ended run.
        if (e.ExceptionObject is Exception exception && Crash(exception) && e.IsTerminating)
        {
            // The last handler to run before this process ends, so the run is closed now.
            _outbox.ClearRunning();
        }
    }

    internal void OnUnobserved(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        ArgumentNullException.ThrowIfNull(e);
        // An exception already reported where it was caught is not reported again here.
        if (e.Exception.InnerExceptions.Count > 0 && e.Exception.InnerExceptions.All(Reported))
        {
            e.SetObserved();
            return;
        }
        // Unlike the skip path above, this path never calls SetObserved, so the runtime's own
        // handling of the exception is unchanged.
        Keep(() => CrashScrubber.UnobservedTask(e.Exception, Context()));
    }

    /// <summary>
    /// AddOrUpdate is used because the same exception can arrive here twice, and Add throws on a
    /// key that is already present.
    /// </summary>
    private void Remember(Exception exception) => _reported.AddOrUpdate(exception, _reported);

    private bool Reported(Exception exception) => _reported.TryGetValue(exception, out _);
}
