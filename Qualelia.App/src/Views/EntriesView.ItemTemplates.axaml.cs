/*
 * Builds the control trees for the entry screen's item templates, with each factory taking a
 * service provider and returning a new tree on every call. Each factory gets a context from
 * CreateContext and records the root as IntermediateRoot. While it builds children, it uses that
 * context's parent stack and name scope. Each control opens with BeginInit and closes with EndInit
 * only after its children are attached, so init calls and PushParent/PopParent calls nest and
 * unwind in reverse order. Two factories return empty grouped-row containers, two return field
 * rows (a copy-on-press value and an attachment with a save button), and one returns a horizontal
 * wrap panel.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Qualelia.App.Controls;
using Qualelia.App.Resources;

namespace Qualelia.App.Views;

internal sealed partial class EntriesView : UserControl
{
    private partial class ItemTemplates
    {
        /// <summary>
        /// Returns an empty GroupedRows. BeginInit and EndInit run back to back because nothing is
        /// added between them.
        /// </summary>
        public static object BuildFieldsPanel(IServiceProvider serviceProvider)
        {
            var instance = CreateContext(serviceProvider);
            instance.IntermediateRoot = new GroupedRows();
            var initialize = (ISupportInitialize)instance.IntermediateRoot;
            initialize.BeginInit();
            initialize.EndInit();
            return instance.IntermediateRoot;
        }

        /// <summary>
        /// Builds a row whose content is a press-to-copy button that wraps the field's value, so
        /// pressing anywhere on the shown value runs the item's CopyField command.
        /// </summary>
        public static object BuildFieldRow(IServiceProvider serviceProvider)
        {
            var instance = CreateContext(serviceProvider);
            var row = new FieldRow();
            instance.IntermediateRoot = row;
            ((ISupportInitialize)row).BeginInit();
            instance.PushParent(row);
            row.Classes.Add("item-field");
            // ActionsFirst is set only on this row. The attachment row built by BuildAttachmentRow
            // leaves it at its default.
            row.ActionsFirst = true;
            row.Bind(FieldRow.LabelProperty, new Binding("Label"));
            row.Bind(ToolTip.TipProperty, new Binding("Label"));

            var copyButton = new PressToCopy();
            ((ISupportInitialize)copyButton).BeginInit();
            row.Content = copyButton;
            instance.PushParent(copyButton);
            copyButton.Name = "CopyFieldValue";
            // Registering the same string that was set as Name lets the button be found by name
            // within this template's scope.
            instance.AvaloniaNameScope.Register("CopyFieldValue", copyButton);
            copyButton.Classes.Add("quiet");
            copyButton.RevealsOnHover = true;
            copyButton.Bind(Button.CommandProperty, new Binding("CopyField"));
            ToolTip.SetTip(copyButton, Strings.CopyTheValueTheClipboardClearsItself);
            // With a label of Password, the automation id becomes CopyField:Password, which gives
            // each row's copy button a distinct id.
            copyButton.Bind(AutomationProperties.AutomationIdProperty,
                new Binding("Label") { StringFormat = "CopyField:{0}" });
            copyButton.Bind(AutomationProperties.NameProperty,
                new Binding("Label") { StringFormat = Strings.CopyValue });

            var value = new RevealedValue();
            ((ISupportInitialize)value).BeginInit();
            copyButton.Content = value;
            instance.PushParent(value);
            value.Name = "FieldValue";
            instance.AvaloniaNameScope.Register("FieldValue", value);
            // An empty binding path hands the whole data item to Source, not one of its members.
            // The mask length comes separately from the item's Length.
            value.Bind(RevealedValue.SourceProperty, new Binding());
            value.Bind(RevealedValue.MaskedLengthProperty, new Binding("Length"));
            value.Bind(AutomationProperties.NameProperty, new Binding("Label"));
            value.Bind(RevealedValue.FontFamilyProperty,
                new DynamicResourceExtension("KpMono").ProvideValue(instance));
            // Width follows the nearest enclosing PressToCopy, which is copyButton, so the value
            // is sized to the button. ClipToBounds below cuts off anything drawn past that width.
            value.Bind(Layoutable.WidthProperty, new Binding("Width")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(PressToCopy) }
            });
            value.WrapsShownValue = true;
            value.HorizontalAlignment = HorizontalAlignment.Left;
            value.VerticalAlignment = VerticalAlignment.Center;
            value.ClipToBounds = true;
            // Pops run in the reverse order of the pushes: the value first, then the copy button,
            // then the row, each followed by its own EndInit.
            instance.PopParent();
            ((ISupportInitialize)value).EndInit();

            instance.PopParent();
            ((ISupportInitialize)copyButton).EndInit();

            instance.PopParent();
            ((ISupportInitialize)row).EndInit();
            return row;
        }

        /// <summary>
        /// Same as BuildFieldsPanel: a new, empty GroupedRows with nothing added between BeginInit
        /// and EndInit.
        /// </summary>
        public static object BuildAttachmentsPanel(IServiceProvider serviceProvider)
        {
            var instance = CreateContext(serviceProvider);
            instance.IntermediateRoot = new GroupedRows();
            var initialize = (ISupportInitialize)instance.IntermediateRoot;
            initialize.BeginInit();
            initialize.EndInit();
            return instance.IntermediateRoot;
        }

        /// <summary>
        /// Builds an attachment row that shows the label as both the row label and the body text,
        /// with a save button in the actions slot.
        /// </summary>
        public static object BuildAttachmentRow(IServiceProvider serviceProvider)
        {
            var instance = CreateContext(serviceProvider);
            var row = new FieldRow();
            instance.IntermediateRoot = row;
            ((ISupportInitialize)row).BeginInit();
            instance.PushParent(row);
            row.Classes.Add("item-field");
            row.Classes.Add("mono-label");
            row.Bind(FieldRow.LabelProperty, new Binding("Label"));

            var saveButton = new Button();
            ((ISupportInitialize)saveButton).BeginInit();
            // The button goes into Actions, not Content, so it sits in the row's action area while
            // the TextBlock below fills Content.
            row.Actions = saveButton;
            instance.PushParent(saveButton);
            saveButton.Name = "SaveAttachment";
            instance.AvaloniaNameScope.Register("SaveAttachment", saveButton);
            saveButton.Classes.Add("ghost");
            saveButton.Classes.Add("sm");
            saveButton.Content = Strings.SaveEllipsis;
            ToolTip.SetTip(saveButton, Strings.SaveACopyToAFile);
            // The label also serves as the button's automation name, so each attachment's save
            // button is announced by its own label.
            saveButton.Bind(AutomationProperties.NameProperty, new Binding("Label"));
            saveButton.Bind(Button.CommandProperty, new Binding("SaveAttachment"));
            instance.PopParent();
            ((ISupportInitialize)saveButton).EndInit();

            var text = new TextBlock();
            ((ISupportInitialize)text).BeginInit();
            row.Content = text;
            instance.PushParent(text);
            text.Classes.Add("value");
            text.Bind(TextBlock.TextProperty, new Binding("Label"));
            text.VerticalAlignment = VerticalAlignment.Center;
            instance.PopParent();
            ((ISupportInitialize)text).EndInit();

            instance.PopParent();
            ((ISupportInitialize)row).EndInit();
            return row;
        }

        /// <summary>
        /// Returns a WrapPanel whose items flow left to right, wrap onto new lines and align to the
        /// end of each line.
        /// </summary>
        public static object BuildWrapPanel(IServiceProvider serviceProvider)
        {
            var instance = CreateContext(serviceProvider);
            instance.IntermediateRoot = new WrapPanel();
            var initialize = (ISupportInitialize)instance.IntermediateRoot;
            initialize.BeginInit();
            ((AvaloniaObject)instance.IntermediateRoot).SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            ((AvaloniaObject)instance.IntermediateRoot).SetValue(WrapPanel.ItemsAlignmentProperty, WrapPanelItemsAlignment.End, BindingPriority.Template);
            initialize.EndInit();
            return instance.IntermediateRoot;
        }
    }
}
