/*
 * The seam between the update screen and whatever checks for and installs updates: the running
 * version, a check, an install with its progress, emptying the staging folder. CoreUpdater puts
 * the core's Updater behind it; UpdateState names where AppUpdates has got to.
 */
using Qualelia.Core.Updates;
using Qualelia.Infrastructure;

namespace Qualelia.App;

/// <summary>What checks the feed and installs an update for this copy.</summary>
internal interface IAppUpdater : IDisposable
{
    /// <summary>The version that is running.</summary>
    SemanticVersion Running { get; }

    Task<UpdateCheck> CheckAsync(CancellationToken ct);

    Task<UpdateInstall> InstallAsync(UpdateFeed offer, IProgress<UpdateProgress> progress, CancellationToken ct);

    /// <summary>Removes what an earlier download left.</summary>
    void ClearStaging();
}

/// <summary>Where checking for and installing an update has got to.</summary>
internal enum UpdateState
{
    /// <summary>This copy cannot replace itself.</summary>
    Unavailable,
    NotCheckedYet,
    Checking,
    Current,
    CheckFailed,
    Available,
    Updating,
    /// <summary>The offer stands, but installing it was refused.</summary>
    Refused,
}
