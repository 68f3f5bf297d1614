/*
 * Fills the named text blocks after the markup loads, makes the dismiss button close the window
 * and gives it focus once the window opens.
 */
using System;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Qualelia.Core;

namespace Qualelia.App.Views;

// Small informational window. The version comes from Qualelia.Core.CoreInfo;
// the copyright from the assembly metadata, so neither ever needs updating here.
internal sealed partial class AboutWindow : PromptWindow
{
    public AboutWindow()
    {
        // Must run before the lookups below, which find controls the markup creates.
        AvaloniaXamlLoader.Load(this);
        FrameCard();

        this.FindControl<TextBlock>("VersionText").Text = Version;
        this.FindControl<TextBlock>("CopyrightText").Text = Copyright;

        var dismiss = this.FindControl<Button>("Dismiss");
        dismiss.Click += (_, _) => Close();
        Opened += (_, _) => dismiss.Focus();
    }

    internal static string Version => $"Version {CoreInfo.Version}";

    internal static string Copyright => typeof(AboutWindow).Assembly
        .GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "Copyright qualelia";
}
