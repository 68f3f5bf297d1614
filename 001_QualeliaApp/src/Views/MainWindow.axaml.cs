/*
 * The main window: a menu button over the screen that is shown (the start screen, or the shell
 * around an open vault).
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();
}
