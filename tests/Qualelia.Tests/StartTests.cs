using Avalonia.Controls;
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
}
