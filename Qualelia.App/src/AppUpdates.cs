/*
 * Keeps the state of checking for and installing an update as an observable object, and State
 * drives every property the page reads. Checks go through an IAppUpdater, either on demand through
 * CheckNowCommand or on a timer that the CheckForUpdates preference switches on and off. An offer
 * found by a check is installed through UpdateCommand. Progress comes back onto the main thread
 * through the post delegate, and an install that is not refused is handed to Relaunch. Start must
 * be called before the timer and the preference tracking begin. Dispose cancels what is in flight
 * and disposes the updater.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;
using Qualelia.Core;
using Qualelia.Core.Updates;

namespace Qualelia.App;

/// <summary>
/// Follows the copy's own feed: checks for an update and installs one, through the
/// updater the host has wired up.
/// </summary>
internal sealed class AppUpdates : ObservableObject, IDisposable
{
    /// <summary>
    /// Null means this copy cannot update itself: State stays Unavailable, and every check and
    /// install returns at once.
    /// </summary>
    private readonly IAppUpdater? _updater;
    private readonly DesktopPreferences _preferences;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Timer ticks and progress reports arrive on other threads; passing them through this delegate
    /// means state is only changed on the main thread.
    /// </summary>
    private readonly Action<Action> _post;
    /// <summary>
    /// Cancelled by Dispose. Its token goes to every check and install, and the
    /// OperationCanceledException that ends them is caught and dropped.
    /// </summary>
    private readonly CancellationTokenSource _ending = new();

    /// <summary>
    /// Non-null exactly while automatic checks are on; Follow disposes it and replaces it.
    /// </summary>
    private System.Threading.ITimer? _timer;
    /// <summary>
    /// The setting Follow last applied. It starts false, so Start with the preference on creates
    /// the timer, and Start with it off creates nothing.
    /// </summary>
    private bool _checksAutomatically;
    private UpdateState _state;
    /// <summary>
    /// The offer from the last answered check; it is null when that check found nothing, and an
    /// unanswered check leaves it as it was.
    /// </summary>
    private UpdateFeed? _offer;
    private UpdateRefusal? _refusal;
    /// <summary>
    /// Reset to Downloading at 0 when an install begins, replaced by each report while Updating,
    /// and set to Installing once the install succeeds, which Status words as restarting.
    /// </summary>
    private UpdateProgress _progress;

    /// <remarks>
    /// Early enough to cover a machine that was switched on just for this; the
    /// interval after measures from when a check began, so it is not one check a
    /// day but roughly one a day.
    /// </remarks>
    internal static readonly TimeSpan FirstCheck = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The timer's period. With FirstCheck, switching checks on at Start gives a first check after
    /// 10 seconds, the next after 24 hours and 10 seconds, and so on.
    /// </summary>
    internal static readonly TimeSpan BetweenChecks = TimeSpan.FromHours(24);

    /// <param name="updater">What checks and installs, and what is running; nothing where it can act.</param>
    /// <param name="preferences">Whether the copy checks on its own; follows it as it is changed.</param>
    /// <param name="clock">Makes the timer the checks run on.</param>
    /// <param name="post">Runs a piece of work on the main thread.</param>
    internal AppUpdates(IAppUpdater? updater, DesktopPreferences preferences, TimeProvider clock, Action<Action> post)
    {
        ArgumentNullException.ThrowIfNull(preferences);
        ArgumentNullException.ThrowIfNull(clock);
        ArgumentNullException.ThrowIfNull(post);

        _updater = updater;
        _preferences = preferences;
        _clock = clock;
        _post = post;
        // The starting state depends only on whether an updater was given.
        _state = updater is null ? UpdateState.Unavailable : UpdateState.NotCheckedYet;

        // A check may run in every state but these three; NotCheckedYet, Current, CheckFailed,
        // Available and Refused all allow another one.
        CheckNowCommand = new AsyncRelayCommand(CheckAsync, () => State is not (UpdateState.Unavailable
            or UpdateState.Checking or UpdateState.Updating));
        // Installing is enabled only while an offer stands, which includes the Refused state, so a
        // refused install can be tried again.
        UpdateCommand = new AsyncRelayCommand(UpdateAsync, () => IsAvailable);
    }

    /// <summary>Raised whenever <see cref="State" /> changes.</summary>
    internal event Action? Changed;

    /// <summary>Asks the host to end this copy so the staged one can take its place.</summary>
    /// <remarks>
    /// Nothing here knows what ending is: the host does, since it is what turns the
    /// windows and the tray into nothing it will keep running.
    /// </remarks>
    internal Action<UpdateInstall>? Relaunch { get; set; }

    /// <summary>Check for an update now.</summary>
    internal AsyncRelayCommand CheckNowCommand { get; }

    /// <summary>Replaces this copy with the one that was checked.</summary>
    internal AsyncRelayCommand UpdateCommand { get; }

    /// <summary>Where the check and the update have got to.</summary>
    internal UpdateState State
    {
        get => _state;
        private set
        {
            // SetProperty returns false for an unchanged value, so setting the same state again
            // raises nothing.
            if (SetProperty(ref _state, value))
            {
                OnPropertyChanged(string.Empty); // every line on the page reads a state
                // Both commands' CanExecute read State, so they are asked again on every change.
                CheckNowCommand.NotifyCanExecuteChanged();
                UpdateCommand.NotifyCanExecuteChanged();
                Changed?.Invoke();
            }
        }
    }

    /// <summary>Whether there is an updater this copy can replace itself with.</summary>
    internal bool CanUpdateItself => _updater is not null;

    /// <summary>
    /// Whether there is an update to be taken.
    /// </summary>
    /// <remarks>
    /// <see cref="UpdateState.Refused" /> still has it: the offer is what the refusal
    /// refers to, so it must still be offered after a check that failed.
    /// </remarks>
    internal bool IsAvailable => State is UpdateState.Available or UpdateState.Refused;

    /// <summary>Whether that update is being installed.</summary>
    internal bool IsUpdating => State == UpdateState.Updating;

    /// <summary>
    /// Whether the copy can be told to check, because there is no update on offer and
    /// none is in the middle, which from outside both states read as a plain check.
    /// </summary>
    internal bool OffersCheckNow => CanUpdateItself && !IsAvailable && !IsUpdating;

    /// <summary>How far an update in the middle of being installed has got, if it is known.</summary>
    internal double Percent => _progress.Fraction.GetValueOrDefault() * 100;

    /// <summary>
    /// Whether the page's progress bar shows how far along an update being installed is.
    /// </summary>
    internal bool HasPercent => _progress is { Stage: UpdateStage.Downloading, Fraction: not null };

    /// <summary>What the page asks of the copy on offer, by version.</summary>
    internal string UpdateHeader => UseText.Version(Strings.UpdateToValue, _offer?.Version.ToString() ?? string.Empty);

    /// <summary>The copy that is running.</summary>
    internal string VersionLabel => UseText.Version(Strings.QualeliaVersionValue, _updater?.Running.ToString() ?? CoreInfo.Version);

    /// <summary>
    /// What has changed, as the feed words it, if anything is to say.
    /// </summary>
    internal string? Notes => IsAvailable || IsUpdating ? _offer?.Notes : null;

    /// <summary>Whether there is anything to show under the offer.</summary>
    internal bool HasNotes => Notes is not null;

    /// <summary>The page's main line: what the last check found, or what is being done.</summary>
    internal string Status => State switch
    {
        UpdateState.Unavailable => Strings.ThisCopyCannotUpdateItself,
        UpdateState.NotCheckedYet => Strings.UpdatesNotCheckedYet,
        UpdateState.Checking => Strings.CheckingForUpdates,
        UpdateState.Current => Strings.QualeliaIsUpToDate,
        UpdateState.CheckFailed => Strings.UpdateCheckFailed,
        UpdateState.Available => UseText.Version(Strings.QualeliaValueIsAvailable, _offer?.Version.ToString() ?? string.Empty),
        UpdateState.Updating => _progress.Stage switch
        {
            UpdateStage.Downloading => UseText.Version(Strings.DownloadingQualeliaValue, _offer?.Version.ToString() ?? string.Empty),
            UpdateStage.Verifying => UseText.Version(Strings.VerifyingQualeliaValue, _offer?.Version.ToString() ?? string.Empty),
            _ => Strings.RestartingQualelia,
        },
        UpdateState.Refused => Refused(_refusal),
        _ => Strings.UpdatesNotCheckedYet,
    };

    /// <summary>
    /// Starts checking, and keeps checking every <see cref="BetweenChecks" /> once the
    /// copy is asked to, for as long as it is running.
    /// </summary>
    /// <remarks>
    /// Still set once an update has been taken: it runs until the copy ends, because
    /// the copy notices a publication the same way, and a replacement that cannot
    /// check again is one nobody can ever take.
    /// </remarks>
    internal void Start()
    {
        // Without an updater, Start does nothing: no preference subscription and no timer.
        if (_updater is null)
        {
            return; // no own copy to replace: there is nothing this can act on
        }

        // What an earlier copy left, once: the check would ask for a newer one
        // anyway, and answer with it where there is one.
        _updater.ClearStaging();
        // Subscribed before the first Follow so that later preference changes switch the timer
        // too.
        _preferences.Changed += OnPreferencesChanged;
        // The first Follow waits FirstCheck; a later switch-on through the preference checks at
        // once.
        Follow(on: _preferences.Current.CheckForUpdates, due: FirstCheck);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // The subscription and the timer go first so no new check is scheduled. Cancelling _ending
        // then signals the operations in flight before the token source and the updater are
        // disposed.
        _preferences.Changed -= OnPreferencesChanged;
        _timer?.Dispose();
        _ending.Cancel();
        _ending.Dispose();
        _updater?.Dispose();
    }

    /// <summary>
    /// A preference turned on after Start gives a check at once (due zero), followed by one every
    /// BetweenChecks.
    /// </summary>
    private void OnPreferencesChanged(object? sender, EventArgs e) => Follow(_preferences.Current.CheckForUpdates, TimeSpan.Zero);

    /// <summary>
    /// Turns the timer off or on to match <paramref name="on" />, taking effect at once
    /// so switching it off stops a check that would still have landed.
    /// </summary>
    private void Follow(bool on, TimeSpan due)
    {
        // A preference change that leaves CheckForUpdates as it was returns here, so it neither
        // restarts the timer nor triggers an immediate check.
        if (on == _checksAutomatically)
        {
            return;
        }

        _checksAutomatically = on;
        _timer?.Dispose();
        // Each tick posts CheckAsync to the main thread and discards its task; the guard in
        // CheckAsync skips a tick that lands while a check or an install is running.
        _timer = on
            ? _clock.CreateTimer(_ => _post(() => _ = CheckAsync()), null, due, BetweenChecks)
            : null;
    }

    /// <summary>Asks the feed what this copy should be, and says so.</summary>
    private async Task CheckAsync()
    {
        // Guards both the timer path and the command path, so overlapping calls cannot start a
        // second check.
        if (_updater is null || State is UpdateState.Checking or UpdateState.Updating)
        {
            return; // there is nothing to check, or a check is already in flight
        }

        // Remembered so that a failed check can restore the state it started from.
        var before = State;
        // Setting Checking before awaiting disables CheckNowCommand and makes any further call
        // return at the guard.
        State = UpdateState.Checking;
        UpdateCheck check;
        try
        {
            check = await _updater.CheckAsync(_ending.Token);
        }
        catch (OperationCanceledException)
        {
            return; // the copy is ending
        }

        // When no answer came, Available or Refused is restored so the offer can still be taken;
        // anything else becomes CheckFailed. For example, Current followed by a failed check gives
        // CheckFailed, while Available followed by a failed check gives Available again.
        if (!check.Answered)
        {
            // An offer already found is kept through a check that failed.
            State = before is UpdateState.Available or UpdateState.Refused ? before : UpdateState.CheckFailed;
        }
        else
        {
            // Replaced even with null, so an answered check that finds nothing drops the earlier
            // offer, and Current makes IsAvailable false.
            _offer = check.Offer;
            // What was wrong with the last one is not what the page is about.
            _refusal = null;
            // An answer with no update in it is "up to date", said as such.
            State = check.Offer is null ? UpdateState.Current : UpdateState.Available;
        }
    }

    /// <summary>
    /// Replaces this copy with the one that was offered: downloads it, checks it
    /// before running any of it, puts it in place, and asks the copy to end so the
    /// replacement can launch.
    /// </summary>
    private async Task UpdateAsync()
    {
        // Needs a standing offer and an Available or Refused state; the offer is copied into a
        // local so the install works on the one that was checked.
        if (_updater is null || _offer is not { } offer || !IsAvailable)
        {
            return; // nothing was offered to be installed
        }

        // Set before State so that the change notification State raises already reads Downloading
        // at 0.
        _progress = new UpdateProgress(UpdateStage.Downloading, Fraction: 0);
        State = UpdateState.Updating;
        UpdateInstall install;
        try
        {
            // Readings reach Report through Reported, which posts each one to the main thread.
            install = await _updater.InstallAsync(offer, new Reported(this), _ending.Token);
        }
        catch (OperationCanceledException)
        {
            return; // The copy is ending; there is nothing to say to a page with no-one to show it to.
        }

        // The offer is kept and State becomes Refused, which counts as available, so UpdateCommand
        // is enabled again for a retry.
        if (install.Refusal is { } refusal)
        {
            _refusal = refusal;
            State = UpdateState.Refused;
            return;
        }

        // State stays Updating and only the stage becomes Installing, so Status shows the
        // restarting line and HasPercent turns false. The notification is raised here directly
        // because State itself does not change.
        _progress = new UpdateProgress(UpdateStage.Installing, Fraction: null);
        OnPropertyChanged(string.Empty);
        // With Relaunch unset, nothing further happens and the page stays on the restarting line.
        Relaunch?.Invoke(install);
    }

    /// <summary>
    /// Puts a reading of how far an update has got on the main thread, where the
    /// page is read from, and does nothing once the moment for it has passed: the
    /// update was refused, cancelled, or finished its own way.
    /// </summary>
    private void Report(UpdateProgress progress) => _post(() =>
    {
        // The test runs inside the posted action, so it sees State as it is when the reading is
        // applied, not when it was sent; a late download fraction after a refusal is dropped.
        if (State == UpdateState.Updating)
        {
            _progress = progress;
            OnPropertyChanged(string.Empty);
        }
    });

    /// <summary>The page's account of a refusal.</summary>
    /// <remarks>
    /// Never the detail the core gives: that is about the machine, in the tongue it
    /// happens in, and says nothing about what went wrong to anyone who can act.
    /// </remarks>
    private static string Refused(UpdateRefusal? refusal) => refusal switch
    {
        UpdateRefusal.Unreachable => Strings.UpdateRefusedUnreachable,
        UpdateRefusal.ChecksumMismatch => Strings.UpdateRefusedChecksum,
        UpdateRefusal.SignatureInvalid => Strings.UpdateRefusedSignature,
        UpdateRefusal.WrongPublisher => Strings.UpdateRefusedPublisher,
        UpdateRefusal.UnsignedRunningCopy => Strings.UpdateRefusedUnsignedCopy,
        UpdateRefusal.NotNotarized => Strings.UpdateRefusedNotarization,
        UpdateRefusal.NotNewer => Strings.UpdateRefusedNotNewer,
        _ => Strings.UpdateRefusedCannotReplace,
    };

    /// <summary>Where an install reports to, from the download's own thread.</summary>
    private sealed class Reported(AppUpdates updates) : IProgress<UpdateProgress>
    {
        /// <summary>
        /// Forwards every reading unchanged; the outer Report decides whether it still applies.
        /// </summary>
        public void Report(UpdateProgress value) => updates.Report(value);
    }
}
