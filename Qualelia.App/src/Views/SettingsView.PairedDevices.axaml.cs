/*
 * Builds the paired-device row in code, binding every element to the row's data context (Name,
 * Summary, Identity, IsConfirmingRemove). The row therefore follows whatever device object the
 * hosting list supplies. Two slots each hold a pair of elements that swap on IsConfirmingRemove:
 * the unpair button or the cancel/confirm pair, and the status line or the question. All three
 * buttons resolve their commands from the data context of the nearest ancestor ItemsControl and
 * pass the device itself, so the list's view model changes the confirming state.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

internal sealed partial class SettingsView
{
    /// <summary>
    /// One paired device's row: its name as the label, a status line, and an unpair action
    /// that asks for confirmation in place before the owning list's command runs.
    /// </summary>
    private static FieldRow BuildPairedDeviceRow()
    {
        var row = new FieldRow();
        row.Bind(FieldRow.LabelProperty, new Binding("Name"));

        var unpair = new Button { Classes = { "sm" }, Content = Strings.UnpairEllipsis };
        unpair.Bind(AutomationProperties.NameProperty, new Binding("Name") { StringFormat = Strings.RemoveThePairingValue });
        // The leading "!" negates the bound value, so this button and the confirm panel are never
        // visible at the same time.
        unpair.Bind(Visual.IsVisibleProperty, new Binding("!IsConfirmingRemove"));
        unpair.Bind(Button.CommandProperty, OwnerListCommand("AskRemoveCommand"));
        // An empty Binding passes the row's own data context, the device, as the parameter, so the
        // shared list command knows which row acted.
        unpair.Bind(Button.CommandParameterProperty, new Binding());

        var confirm = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d };
        confirm.Bind(Visual.IsVisibleProperty, new Binding("IsConfirmingRemove"));
        ShowInView.SetOnShow(confirm, true);

        var cancel = new Button { Classes = { "ghost", "sm" }, Content = Strings.Cancel };
        cancel.Bind(Button.CommandProperty, OwnerListCommand("CancelRemoveCommand"));
        cancel.Bind(Button.CommandParameterProperty, new Binding());
        confirm.Children.Add(cancel);

        var confirmUnpair = new Button { Classes = { "danger", "sm" }, Content = Strings.Unpair };
        confirmUnpair.Bind(
            AutomationProperties.NameProperty,
            new Binding("Name") { StringFormat = Strings.ConfirmRemovingThePairingValue });
        confirmUnpair.Bind(Button.CommandProperty, OwnerListCommand("RemoveCommand"));
        confirmUnpair.Bind(Button.CommandParameterProperty, new Binding());
        confirm.Children.Add(confirmUnpair);

        // Panel puts both children in one cell, and the opposite visibility bindings leave only
        // one showing.
        row.Actions = new Panel { Children = { unpair, confirm } };

        var status = new TextBlock { Classes = { "size-13", "secondary" } };
        MachineRuns.SetInText(status, true);
        status.Bind(TextBlock.TextProperty, new Binding("Summary"));
        status.TextTrimming = TextTrimming.CharacterEllipsis;
        status.Bind(ToolTip.TipProperty, new Binding("Identity"));
        // Hidden during confirmation so the question below takes its place in the same cell.
        status.Bind(Visual.IsVisibleProperty, new Binding("!IsConfirmingRemove"));

        var question = new TextBlock { Classes = { "size-13" } };
        // Name is inserted through the Strings.UnpairValue format, so the question names the
        // device being removed.
        question.Bind(TextBlock.TextProperty, new Binding("Name") { StringFormat = Strings.UnpairValue });
        question.TextTrimming = TextTrimming.CharacterEllipsis;
        question.Bind(Visual.IsVisibleProperty, new Binding("IsConfirmingRemove"));

        row.Content = new Panel { Children = { status, question } };
        return row;
    }

    /// <summary>An empty container for grouped rows.</summary>
    private static GroupedRows BuildGroupedRows() => new();

    /// <summary>A command on the data context of the nearest list that hosts the row.</summary>
    private static Binding OwnerListCommand(string command) =>
        new($"DataContext.{command}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
        };
}
