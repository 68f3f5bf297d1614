/*
 * The idle watcher: every key press, click or wheel turn in the window touches what it watches, a
 * timer asks it to look at the clock every few seconds, and minimizing the window locks at once
 * where the preference says so.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace Qualelia.App.Session;

/// <summary>Keeps an <see cref="IIdleWatched"/> told of the window's use.</summary>
internal sealed class IdleWatcher : IDisposable
{
    private static readonly TimeSpan _look = TimeSpan.FromSeconds(5);

    private readonly Window _window;
    private readonly IIdleWatched _watched;
    private readonly Func<bool> _locksWhenMinimized;
    private readonly Action _lockMinimized;
    private readonly DispatcherTimer _timer;

    /// <param name="locksWhenMinimized">Whether minimizing the window locks, read at each minimize.</param>
    /// <param name="lockMinimized">Locks, for the minimized reason.</param>
    internal IdleWatcher(Window window, IIdleWatched watched, Func<bool> locksWhenMinimized, Action lockMinimized)
    {
        _window = window;
        _watched = watched;
        _locksWhenMinimized = locksWhenMinimized;
        _lockMinimized = lockMinimized;
        // Tunnelled and handled-too, so input that a control consumes still counts as use.
        window.AddHandler(InputElement.KeyDownEvent, OnUsed, RoutingStrategies.Tunnel, handledEventsToo: true);
        window.AddHandler(InputElement.PointerPressedEvent, OnUsed, RoutingStrategies.Tunnel, handledEventsToo: true);
        window.AddHandler(InputElement.PointerWheelChangedEvent, OnUsed, RoutingStrategies.Tunnel, handledEventsToo: true);
        window.PropertyChanged += OnWindowChanged;
        _timer = new DispatcherTimer(_look, DispatcherPriority.Background, (_, _) => _watched.Reevaluate());
        _timer.Start();
    }

    private void OnUsed(object? sender, RoutedEventArgs e) => _watched.Touch();

    private void OnWindowChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == Window.WindowStateProperty && _window.WindowState == WindowState.Minimized && _locksWhenMinimized())
            _lockMinimized();
    }

    public void Dispose()
    {
        _timer.Stop();
        _window.RemoveHandler(InputElement.KeyDownEvent, OnUsed);
        _window.RemoveHandler(InputElement.PointerPressedEvent, OnUsed);
        _window.RemoveHandler(InputElement.PointerWheelChangedEvent, OnUsed);
        _window.PropertyChanged -= OnWindowChanged;
    }
}
