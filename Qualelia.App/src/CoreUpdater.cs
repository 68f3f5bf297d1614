/*
 * Adapts the core's Updater to the IAppUpdater seam that the update screen uses, passing every
 * member straight through to the one updater it wraps; disposing the adapter disposes that
 * updater.
 */
using Qualelia.Core.Updates;

namespace Qualelia.App;

/// <summary>
/// The core's binary updater behind the seam the update screen uses.
/// </summary>
/// <param name="updater">The one updater this process holds.</param>
internal sealed class CoreUpdater(Updater updater) : IAppUpdater
{
    /// <inheritdoc />
    public Infrastructure.SemanticVersion Running => updater.Running;

    /// <summary>Join this process's updater, or <see langword="null"/> when its binary cannot be replaced.</summary>
    /// <param name="home">The QualeLia home the updater works under.</param>
    internal static CoreUpdater? ForThisProcess(string home)
    {
        Updater? updater = Updater.ForThisProcess(home);
        // A null from the core means this process's binary cannot be replaced, so no adapter is
        // built and the caller gets null rather than a wrapper with nothing behind it.
        return updater is null ? null : new CoreUpdater(updater);
    }

    /// <inheritdoc />
    public Task<UpdateCheck> CheckAsync(CancellationToken ct) => updater.CheckAsync(ct);

    /// <inheritdoc />
    public Task<UpdateInstall> InstallAsync(UpdateFeed offer,
        IProgress<UpdateProgress> progress, CancellationToken ct)
        => updater.InstallAsync(offer, progress, ct);

    /// <inheritdoc />
    public void ClearStaging() => updater.ClearStaging();

    /// <inheritdoc />
    public void Dispose() => updater.Dispose();
}
