/*
 * Supplies shared factories for the log screen's list panels and line templates. The panels are
 * StackPanels that differ only in spacing, 4 or 8. Each line is a wrapping TextBlock bound to its
 * own data item and coloured from a theme resource.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class LogView : UserControl
{
    /// <summary>
    /// The factory runs on every use, so each list gets a fresh panel rather than sharing one
    /// instance.
    /// </summary>
    private static readonly FuncTemplate<Panel?> CompactListPanel = new(() => CreateListPanel(4d));

    private static readonly FuncTemplate<Panel?> SpacedListPanel = new(() => CreateListPanel(8d));

    private static readonly FuncDataTemplate<object> PrimaryLineTemplate = new((_, _) => CreatePrimaryLine());

    private static readonly FuncDataTemplate<object> RunLineTemplate = new((_, _) => CreateRunLine());

    private static StackPanel CreateListPanel(double spacing)
    {
        var panel = new StackPanel();
        // Template priority lets a style or local value on the panel override this spacing.
        panel.SetValue(StackPanel.SpacingProperty, spacing, BindingPriority.Template);
        return panel;
    }

    private static TextBlock CreatePrimaryLine()
    {
        var text = new TextBlock();
        // A path-less binding targets the DataContext, which is the log entry itself.
        text.Bind(TextBlock.TextProperty, new Binding());
        text.TextWrapping = TextWrapping.Wrap;
        text.Classes.Add("size-13");
        // The resource observable re-applies the brush whenever the theme resource changes.
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("KpTextPrimary"));
        return text;
    }

    private static TextBlock CreateRunLine()
    {
        var text = new TextBlock();
        MachineRuns.SetInText(text, true);
        text.Bind(TextBlock.TextProperty, new Binding());
        text.TextWrapping = TextWrapping.Wrap;
        text.Classes.Add("size-13");
        // A fixed 19 line height and 640 width cap keep run output in a narrower, left-aligned
        // column.
        text.LineHeight = 19d;
        text.MaxWidth = 640d;
        text.HorizontalAlignment = HorizontalAlignment.Left;
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("KpTextSecondary"));
        return text;
    }
}
