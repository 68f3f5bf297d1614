/*
 * The window that stands in for a system notification nobody answered: a request came for a
 * locked vault. Unlock closes it and opens the vault's unlock screen; Cancel, or a minute
 * without an answer, closes it.
 */
using Avalonia.Controls;
using Avalonia.Threading;

namespace Qualelia.App.Views;

/// <summary>Tells the person a locked vault was asked for, and offers to unlock it.</summary>
internal sealed partial class LockedNoticeWindow : Window
{
    /// <summary>How long the window waits for an answer before it goes.</summary>
    private static readonly TimeSpan _stands = TimeSpan.FromMinutes(1);

    private readonly ITimer? _timeout;

    public LockedNoticeWindow() : this("", () => { }, TimeProvider.System) { }

    internal LockedNoticeWindow(string fileName, Action open, TimeProvider clock)
    {
        InitializeComponent();
        var name = Path.GetFileNameWithoutExtension(fileName);
        this.FindControl<TextBlock>("Heading")!.Text = $"{name} is locked";
        this.FindControl<TextBlock>("Body")!.Text = $"Something asked qualelia for {name}. Unlock it to answer.";
        this.FindControl<Button>("OpenVault")!.Click += (_, _) =>
        {
            Close();
            open();
        };
        this.FindControl<Button>("Dismiss")!.Click += (_, _) => Close();
        _timeout = clock.CreateTimer(_ => Dispatcher.UIThread.Post(Close), null, _stands, Timeout.InfiniteTimeSpan);
        Closed += (_, _) => _timeout?.Dispose();
    }
}
