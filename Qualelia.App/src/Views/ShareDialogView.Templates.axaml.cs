/*
 * Holds static templates that the dialog's lists share, so every list that uses them builds the
 * same controls for its rows.
 */
#nullable disable
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views {

    /// <summary>
    /// ShareDialogView
    /// </summary>
    internal sealed partial class ShareDialogView : UserControl {

        private static readonly ITemplate<Panel> SingleRowPanelTemplate = new FuncTemplate<Panel>(() => {
            var grid = new UniformGrid();
            // Template priority lets a style or local value still override the single row.
            grid.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
            return grid;
        });

        /// <summary>
        /// Bindings resolve against each item, which must expose IsChecked and Label (ShareFieldChoice).
        /// </summary>
        private static readonly FuncDataTemplate<object> OptionItemTemplate = new FuncDataTemplate<object>((_, _) => new CheckBox {
            [!ToggleButton.IsCheckedProperty] = new Binding("IsChecked"),
            [!ContentControl.ContentProperty] = new Binding("Label"),
        });

        private static readonly FuncDataTemplate<object> TtlItemTemplate = new FuncDataTemplate<object>((_, _) => new TextBlock {
            [!TextBlock.TextProperty] = new Binding { Converter = SharingViewModel.TtlInWords },
        });

        private static Panel BuildChoicePanel() => SingleRowPanelTemplate.Build();

        private static Control BuildFieldChoice() => OptionItemTemplate.Build(null);

        private static Control BuildExpiryChoice() => TtlItemTemplate.Build(null);
    }
}
