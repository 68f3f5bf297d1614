/*
 * Checks the app's start in a headless Avalonia run. The main window comes up holding a control
 * named MenuButton. Separately, a TermsGate whose Ask hook opens the terms window and clicks its
 * Agree button reports agreement, and it stores that answer where a fresh gate over the same home
 * reads it back as HasAgreed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Qualelia.App;
using Qualelia.App.Resources;
using Qualelia.App.Terms;
using Qualelia.App.Views;

namespace Qualelia.Tests;

public class StartTests
{
    [Fact]
    public async Task TheAppBuildsItsMainWindowWithItsMenuButton()
    {
        var found = await Headless.Run(() =>
        {
            var window = new MainWindow();
            window.Show();
            var menu = window.FindControl<Button>("MenuButton");
            window.Close();
            return menu is not null;
        });
        Assert.True(found);
    }

    /// <summary>The gate as the start makes it: asked in the terms window, agreed, and kept in the home's settings.</summary>
    [Fact]
    public async Task AgreeingInTheTermsWindowIsKeptInTheHomesSettings()
    {
        var home = Directory.CreateTempSubdirectory("qualelia-terms-").FullName;
        var agreed = await Headless.RunAsync(async () =>
        {
            var window = new MainWindow();
            window.Show();
            var gate = new TermsGate(new DesktopPreferences(home))
            {
                Ask = asking =>
                {
                    var dialog = new TermsAgreementWindow { DataContext = asking };
                    // ShowDialog starts the dialog before Agree is clicked, so the click lands on
                    // an open window. Its task goes back to the gate, which awaits it.
                    var shown = dialog.ShowDialog(window);
                    dialog.FindControl<Button>("Agree")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                    return shown;
                },
            };
            var agreed = await gate.AgreedFirstAsync(Strings.AgreeingSendsYourSignInLink);
            window.Close();
            return agreed;
        });
        Assert.True(agreed);
        // A new gate over new preferences can only see the answer if it was written under the
        // home, not kept in the first gate's memory.
        Assert.True(new TermsGate(new DesktopPreferences(home)).HasAgreed);
        Directory.Delete(home, true);
    }
}
