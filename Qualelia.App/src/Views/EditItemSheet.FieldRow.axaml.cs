/*
 * Builds the editor row for one custom field entirely in code and returns it, registering each
 * interactive control under a fixed name in the supplied name scope. No binding names a source, so
 * all of them resolve against the data context the row inherits: the field's DisplayName, Name, Value,
 * IsWritable, IsProtected, NameProblem and commands. The row's Actions slot gets the generate, protect
 * and remove buttons. Its Content gets a two-column name/value grid, then the error line, then the
 * strength caption.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

/// <summary>
/// Builds the row that edits a single custom field: the name and masked value side by side, with
/// generate / protect / remove actions, followed by an error line and a status caption.
/// </summary>
internal sealed partial class EditItemSheet : UserControl
{
    /// <summary>
    /// The six names registered below are fixed, so a scope can resolve only one row built this
    /// way.
    /// </summary>
    private static FieldRow BuildEditedFieldRow(INameScope scope)
    {
        var row = new FieldRow { Name = "EditedField" };
        scope.Register("EditedField", row);
        row.Classes.Add("item-field");
        row.Classes.Add("named");
        row.Bind(FieldRow.LabelProperty, new Binding("DisplayName"));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2d,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0d, 2d, 0d, 0d),
        };
        row.Actions = actions;

        var generate = new Button { Name = "EditedFieldGenerate" };
        actions.Children.Add(generate);
        scope.Register("EditedFieldGenerate", generate);
        generate.Classes.Add("icon");
        generate.Classes.Add("ghost");
        generate.Classes.Add("sm");
        // Generate has no IsEnabled binding; as with any Button given a command, its enabled state
        // follows the command's CanExecute, and the same holds for remove.
        generate.Bind(Button.CommandProperty, new Binding("GenerateCommand"));
        ToolTip.SetTip(generate, Strings.GenerateAValue);
        AutomationProperties.SetName(generate, Strings.GenerateAValue);
        generate.Content = new KpIcon { Icon = "wand-2", Size = 14d };

        var protect = new ToggleButton { Name = "EditedFieldProtected" };
        actions.Children.Add(protect);
        scope.Register("EditedFieldProtected", protect);
        protect.Classes.Add("icon");
        protect.Classes.Add("ghost");
        protect.Classes.Add("sm");
        // Protection can be toggled only while the field is editable, matching the name and value
        // inputs below.
        protect.Bind(InputElement.IsEnabledProperty, new Binding("IsWritable"));
        protect.Bind(ToggleButton.IsCheckedProperty, new Binding("IsProtected"));
        ToolTip.SetTip(protect, Strings.ProtectThisField);
        // The accessible name is DisplayName run through the Strings.ProtectValue format, so a screen
        // reader hears which field the toggle protects, while the tooltip stays generic.
        protect.Bind(AutomationProperties.NameProperty, new Binding("DisplayName") { StringFormat = Strings.ProtectValue });

        // Both shield icons overlap in one Panel, and their bindings to IsProtected and its
        // negation keep exactly one visible, so the button shows the current state.
        var shields = new Panel();
        protect.Content = shields;

        var shieldOn = new KpIcon { Icon = "shield-check", Size = 14d };
        shields.Children.Add(shieldOn);
        shieldOn.Bind(Visual.IsVisibleProperty, new Binding("IsProtected"));

        var shieldOff = new KpIcon { Icon = "shield", Size = 14d };
        shields.Children.Add(shieldOff);
        shieldOff.Bind(Visual.IsVisibleProperty, new Binding("!IsProtected"));

        var remove = new Button { Name = "EditedFieldRemove" };
        actions.Children.Add(remove);
        scope.Register("EditedFieldRemove", remove);
        remove.Classes.Add("icon");
        remove.Classes.Add("ghost");
        remove.Classes.Add("sm");
        remove.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        ToolTip.SetTip(remove, Strings.RemoveField);
        remove.Bind(AutomationProperties.NameProperty, new Binding("DisplayName") { StringFormat = Strings.RemoveValue });
        remove.Content = new KpIcon { Icon = "trash-2", Size = 14d };

        var body = new StackPanel { Spacing = 4d };
        row.Content = body;

        // The name gets one share of the width and the value two: in a 308-pixel row, 8 go to
        // spacing, leaving 100 for the name and 200 for the value.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,2*"),
            ColumnSpacing = 8d,
        };
        body.Children.Add(grid);

        var nameBox = new TextBox { Name = "EditedFieldName" };
        grid.Children.Add(nameBox);
        scope.Register("EditedFieldName", nameBox);
        nameBox.Classes.Add("bare");
        nameBox.Classes.Add("mono");
        nameBox.Bind(InputElement.IsEnabledProperty, new Binding("IsWritable"));
        nameBox.Bind(TextBox.TextProperty, new Binding("Name"));
        nameBox.PlaceholderText = Strings.FieldName;
        AutomationProperties.SetName(nameBox, Strings.FieldName);

        var valueInput = new MaskedInput { Name = "EditedFieldValue" };
        grid.Children.Add(valueInput);
        scope.Register("EditedFieldValue", valueInput);
        // The name box stays in the default column 0, so only the value needs an explicit column.
        Grid.SetColumn(valueInput, 1);
        valueInput.Classes.Add("bare");
        valueInput.AllowsPaste = true;
        valueInput.Bind(InputElement.IsEnabledProperty, new Binding("IsWritable"));
        // Value reaches the input through Sink, while MaskedLength is fed Value.MaskedLength by a
        // separate binding.
        valueInput.Bind(MaskedInput.SinkProperty, new Binding("Value"));
        valueInput.Bind(MaskedInput.PlaceholderTextProperty, new Binding("ValuePlaceholder"));
        valueInput.Bind(MaskedInput.MaskedLengthProperty, new Binding("Value.MaskedLength"));
        AutomationProperties.SetName(valueInput, Strings.FieldValue);

        var error = new TextBlock { TextWrapping = TextWrapping.Wrap };
        body.Children.Add(error);
        error.Classes.Add("caption");
        error.Classes.Add("danger");
        // The error line shows only when HasNameProblem is true, and NameProblem feeds both Announcer.Says and
        // the visible text, so the announced message matches the one on screen.
        error.Bind(Visual.IsVisibleProperty, new Binding("HasNameProblem"));
        error.Bind(Announcer.SaysProperty, new Binding("NameProblem"));
        error.Bind(TextBlock.TextProperty, new Binding("NameProblem"));

        var status = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            TextWrapping = TextWrapping.Wrap,
        };
        body.Children.Add(status);
        status.Classes.Add("caption");
        // The caption stays hidden unless Value.Strength.IsKnown, and its text is Value.Strength
        // itself, turned into a string by the binding.
        status.Bind(Visual.IsVisibleProperty, new Binding("Value.Strength.IsKnown") { FallbackValue = false });
        status.Bind(TextBlock.TextProperty, new Binding("Value.Strength"));

        return row;
    }
}
