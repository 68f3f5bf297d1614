using Avalonia;
using Avalonia.Headless;

// Tests share process-wide state (the headless session, environment variables, the cheap KDF switch): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Qualelia.Tests;

/// <summary>One headless Avalonia session for every UI test, on its own UI thread.</summary>
public static class Headless
{
    private static readonly Lazy<HeadlessUnitTestSession> _session =
        new(() => HeadlessUnitTestSession.StartNew(typeof(Headless)));

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Qualelia.App.App>()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true });

    public static Task<T> Run<T>(Func<T> action) => _session.Value.Dispatch(action, CancellationToken.None);

    /// <summary>Runs <paramref name="action"/> on the UI thread and keeps the dispatcher going until its task ends (timers, posts from other threads).</summary>
    public static Task<T> RunAsync<T>(Func<Task<T>> action) => _session.Value.Dispatch(action, CancellationToken.None);
}
