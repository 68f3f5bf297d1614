/*
 * Two static factories each build one list row as a Grid whose children bind to the row's data
 * context, so one builder serves every item in the list. BuildVaultRow lays out a fold button, a
 * title and a strip of marks in three columns, and BuildProjectRow lays out a name and a count in
 * two. All bindings resolve against the item the row shows, except the fold command, which is
 * taken from the enclosing ListBox. The service provider argument is never read.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;

namespace Qualelia.App.Views
{
    internal sealed partial class ShellView : UserControl
    {
        private partial class SidebarRowTemplates
        {
            public static object BuildVaultRow(IServiceProvider _)
            {
                // Both Auto columns size to their content and the star column takes what is left,
                // so a long title is what gets squeezed.
                var row = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                };
                // Each row gets its own name scope, so every row can register "VaultSaveMark"
                // without clashing with the other rows.
                var scope = new NameScope();
                NameScope.SetNameScope(row, scope);
                row.Bind(ToolTip.TipProperty, new Binding("ShowProjectColumn.ProjectColumnTooltip"));
                row.Bind(AutomationProperties.NameProperty, new Binding("VaultTitle"));

                var fold = new Button
                {
                    Margin = new Thickness(-4, 0, 2, 0),
                };
                fold.Classes.Add("icon");
                fold.Classes.Add("ghost");
                fold.Classes.Add("fold");
                fold.Bind(Visual.IsVisibleProperty, new Binding("ShowFoldControl"));
                // The row's data context is the item, so the command is read from the nearest
                // ListBox ancestor's data context instead.
                fold.Bind(Button.CommandProperty, new Binding("DataContext.FoldCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ListBox),
                    },
                });
                // A binding with no path passes the row's item itself, so the one shared command
                // knows which vault to fold.
                fold.Bind(Button.CommandParameterProperty, new Binding());
                fold.Bind(ToolTip.TipProperty, new Binding("FoldButtonText"));
                // The tooltip and the accessible name share one text, so screen readers hear what
                // a pointer user sees.
                fold.Bind(AutomationProperties.NameProperty, new Binding("FoldButtonText"));

                var foldIcon = new KpIcon();
                foldIcon.Bind(KpIcon.IconProperty, new Binding("FoldIcon"));
                foldIcon.Size = 14;
                fold.Content = foldIcon;
                row.Children.Add(fold);

                // Trimming only applies because the star column caps the title's width.
                var title = new TextBlock
                {
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(title, 1);
                title.Classes.Add("vault");
                title.Bind(TextBlock.TextProperty, new Binding("VaultTitle"));
                row.Children.Add(title);

                var marks = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                Grid.SetColumn(marks, 2);
                row.Children.Add(marks);

                var saveMark = new TextBlock
                {
                    Name = "VaultSaveMark",
                };
                // Registering the mark in this row's scope lets a lookup by "VaultSaveMark" from
                // inside this row find it.
                scope.Register("VaultSaveMark", saveMark);
                saveMark.Classes.Add("count");
                saveMark.Bind(TextBlock.TextProperty, new Binding("VaultSaveStatus"));
                // The mark collapses when there is no status, and the StackPanel spacing then
                // leaves no gap before the lock.
                saveMark.Bind(Visual.IsVisibleProperty, new Binding("HasVaultSaveStatus"));
                saveMark.VerticalAlignment = VerticalAlignment.Center;
                marks.Children.Add(saveMark);

                var lockIcon = new KpIcon
                {
                    Icon = "lock",
                    Size = 14,
                };
                // The lock icon is fixed, and only its visibility follows the item.
                lockIcon.Bind(Visual.IsVisibleProperty, new Binding("HasVaultLock"));
                marks.Children.Add(lockIcon);

                return row;
            }

            public static object BuildProjectRow(IServiceProvider _)
            {
                // The name fills the spare width and the count keeps its natural width at the
                // right edge.
                var row = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                };
                row.Classes.Add("project");
                row.Bind(AutomationProperties.NameProperty, new Binding("SelectionTitle"));
                row.Bind(ToolTip.TipProperty, new Binding("ProjectTooltip"));

                var name = new TextBlock();
                name.Classes.Add("mono");
                name.Classes.Add("size-12");
                // A locally set weight takes precedence over any weight from the "mono" and
                // "size-12" classes.
                name.FontWeight = FontWeight.Normal;
                name.Bind(TextBlock.TextProperty, new Binding("ProjectTooltip"));
                name.TextTrimming = TextTrimming.CharacterEllipsis;
                name.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(name);

                var count = new TextBlock();
                // The name keeps the default column 0.
                Grid.SetColumn(count, 1);
                count.Classes.Add("count");
                count.Bind(TextBlock.TextProperty, new Binding("Count"));
                count.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(count);

                return row;
            }
        }
    }
}
