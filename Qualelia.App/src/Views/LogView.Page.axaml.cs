/*
 * Loads the activity log's markup and gives its lists their templates: each row of the log is
 * made by MakeRow (LogView.EntryRow), the lines Check Log Integrity found in the compact list panel.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class LogView
{
    public LogView()
    {
        AvaloniaXamlLoader.Load(this);
        var rows = this.FindControl<ListBox>("LogRows")!;
        rows.ItemTemplate = new FuncDataTemplate<LogRow>((_, scope) => MakeRow(scope));
        var findings = this.FindControl<ItemsControl>("Findings")!;
        findings.ItemsPanel = CompactListPanel;
        findings.ItemTemplate = RunLineTemplate;
    }
}
