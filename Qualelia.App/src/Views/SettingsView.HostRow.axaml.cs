/*
 * Builds one FieldRow for a host in the settings list: its Actions slot holds an on/off switch and
 * a Cancel/Replace pair, and its Content is a stack with a title and two captions. Each control
 * gets BeginInit, is attached to its parent, and is pushed onto the context's parent stack while
 * its bindings are created. It is then popped and given EndInit, so initialization and the parent
 * stack stay nested. Row values bind to the row's own data context. The three commands come from
 * the BrowserHostsViewModel held by the nearest ItemsControl, and each receives the row's data
 * context as its parameter.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class SettingsView
{
    private partial class HostRowTemplate
    {
        /// <summary>
        /// Returns the finished row typed as object. The context made from serviceProvider carries
        /// the parent stack and the target property that every Provide call reads.
        /// </summary>
        public static object BuildHostRow(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var row = new FieldRow();
            // The root is set before any binding is created, so bindings provided under this
            // context can resolve against the row.
            context.IntermediateRoot = row;
            ((ISupportInitialize)row).BeginInit();
            context.PushParent(row);
            row.Bind(FieldRow.LabelProperty, Provide(context, Inpc(XamlIlHelpers.ojz()), FieldRow.LabelProperty));

            // A plain Panel lays every child over the same area, so the switch and the confirm
            // pair share one spot, and their IsVisible bindings decide which one appears.
            var actions = new Panel();
            ((ISupportInitialize)actions).BeginInit();
            row.Actions = actions;
            context.PushParent(actions);

            var toggle = new ToggleSwitch();
            ((ISupportInitialize)toggle).BeginInit();
            actions.Children.Add(toggle);
            context.PushParent(toggle);
            toggle.Bind(AutomationProperties.NameProperty, Provide(context, Inpc(XamlIlHelpers.okb()), AutomationProperties.NameProperty));
            toggle.Bind(Visual.IsVisibleProperty, Provide(context, Inpc(XamlIlHelpers.okd()), Visual.IsVisibleProperty));
            var isChecked = Inpc(XamlIlHelpers.okf());
            // OneWay means a click never writes IsChecked back to the source. The change reaches
            // the view model only through the command bound below.
            isChecked.Mode = BindingMode.OneWay;
            toggle.Bind(ToggleButton.IsCheckedProperty, Provide(context, isChecked, ToggleButton.IsCheckedProperty));
            toggle.Bind(Button.CommandProperty, Provide(context, HostsCommand(XamlIlHelpers.okh()), Button.CommandProperty));
            // An extension with no path binds to the current data context itself, so the command
            // gets this row's item as its parameter.
            toggle.Bind(Button.CommandParameterProperty, Provide(context, new CompiledBindingExtension(), Button.CommandParameterProperty));
            context.PopParent();
            ((ISupportInitialize)toggle).EndInit();

            var confirm = new StackPanel();
            ((ISupportInitialize)confirm).BeginInit();
            actions.Children.Add(confirm);
            context.PushParent(confirm);
            confirm.Orientation = Orientation.Horizontal;
            confirm.Spacing = 8;
            // The same okk value also drives the second caption at the bottom, so the confirm
            // buttons and that caption show and hide together.
            confirm.Bind(Visual.IsVisibleProperty, Provide(context, Inpc(XamlIlHelpers.okk()), Visual.IsVisibleProperty));
            ShowInView.SetOnShow(confirm, true);

            var cancel = new Button();
            ((ISupportInitialize)cancel).BeginInit();
            confirm.Children.Add(cancel);
            context.PushParent(cancel);
            cancel.Classes.Add("ghost");
            cancel.Classes.Add("sm");
            cancel.Content = Strings.Cancel;
            cancel.Bind(Button.CommandProperty, Provide(context, HostsCommand(XamlIlHelpers.okm()), Button.CommandProperty));
            cancel.Bind(Button.CommandParameterProperty, Provide(context, new CompiledBindingExtension(), Button.CommandParameterProperty));
            context.PopParent();
            ((ISupportInitialize)cancel).EndInit();

            var replace = new Button();
            ((ISupportInitialize)replace).BeginInit();
            confirm.Children.Add(replace);
            context.PushParent(replace);
            replace.Classes.Add("danger");
            replace.Classes.Add("sm");
            replace.Content = Strings.Replace;
            replace.Bind(AutomationProperties.NameProperty, Provide(context, Inpc(XamlIlHelpers.oko()), AutomationProperties.NameProperty));
            replace.Bind(Button.CommandProperty, Provide(context, HostsCommand(XamlIlHelpers.okq()), Button.CommandProperty));
            replace.Bind(Button.CommandParameterProperty, Provide(context, new CompiledBindingExtension(), Button.CommandParameterProperty));
            context.PopParent();
            ((ISupportInitialize)replace).EndInit();

            context.PopParent();
            ((ISupportInitialize)confirm).EndInit();
            context.PopParent();
            ((ISupportInitialize)actions).EndInit();

            var details = new StackPanel();
            ((ISupportInitialize)details).BeginInit();
            row.Content = details;
            context.PushParent(details);
            details.Spacing = 2;
            details.Bind(ToolTip.TipProperty, Provide(context, Inpc(XamlIlHelpers.oks()), ToolTip.TipProperty));

            var title = new TextBlock();
            ((ISupportInitialize)title).BeginInit();
            details.Children.Add(title);
            context.PushParent(title);
            title.Bind(TextBlock.TextProperty, Provide(context, Inpc(XamlIlHelpers.oku()), TextBlock.TextProperty));
            // The title stays on one line and is cut with an ellipsis at the row's width, while
            // both captions wrap instead.
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            title.Classes.Add("size-13");
            // Not() inverts the value read at okw, so the "secondary" class is present exactly
            // when that value is false.
            var secondary = new CompiledBindingExtension(new CompiledBindingPathBuilder().Not().Property(XamlIlHelpers.okw(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            // BindClass adds or removes the class as the binding changes. The "class:secondary"
            // string is the target handed to Provide in place of an AvaloniaProperty.
            StyledElementExtensions.BindClass(title, "secondary", Provide(context, secondary, "class:secondary"), null);
            context.PopParent();
            ((ISupportInitialize)title).EndInit();

            var firstCaption = new TextBlock();
            ((ISupportInitialize)firstCaption).BeginInit();
            details.Children.Add(firstCaption);
            context.PushParent(firstCaption);
            firstCaption.Classes.Add("caption");
            firstCaption.Bind(TextBlock.TextProperty, Provide(context, Inpc(XamlIlHelpers.oky()), TextBlock.TextProperty));
            firstCaption.TextWrapping = TextWrapping.Wrap;
            firstCaption.Bind(Visual.IsVisibleProperty, Provide(context, Inpc(XamlIlHelpers.ola()), Visual.IsVisibleProperty));
            context.PopParent();
            ((ISupportInitialize)firstCaption).EndInit();

            var secondCaption = new TextBlock();
            ((ISupportInitialize)secondCaption).BeginInit();
            details.Children.Add(secondCaption);
            context.PushParent(secondCaption);
            MachineRuns.SetInText(secondCaption, true);
            secondCaption.Classes.Add("caption");
            secondCaption.Bind(TextBlock.TextProperty, Provide(context, Inpc(XamlIlHelpers.olc()), TextBlock.TextProperty));
            secondCaption.TextWrapping = TextWrapping.Wrap;
            secondCaption.Bind(Visual.IsVisibleProperty, Provide(context, Inpc(XamlIlHelpers.okk()), Visual.IsVisibleProperty));
            context.PopParent();
            ((ISupportInitialize)secondCaption).EndInit();

            context.PopParent();
            ((ISupportInitialize)details).EndInit();
            context.PopParent();
            ((ISupportInitialize)row).EndInit();
            // Ten pushes are matched by ten pops, so the parent stack is back where it was on
            // entry when the row is returned.
            return row;
        }

        /// <summary>
        /// Builds a one-step compiled binding that reads the given property from the data context
        /// and follows its INotifyPropertyChanged notifications, so the target updates whenever
        /// that property is raised.
        /// </summary>
        private static CompiledBindingExtension Inpc(IPropertyInfo property)
        {
            return new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
        }

        /// <summary>
        /// Walks up to the first ItemsControl ancestor (index 0), reads its DataContext as an
        /// Avalonia property, casts it to BrowserHostsViewModel, and then reads the given command.
        /// If the row sits under no ItemsControl, or that control's data context is another type,
        /// this path yields no command.
        /// </summary>
        private static CompiledBindingExtension HostsCommand(IPropertyInfo command)
        {
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Ancestor(typeof(ItemsControl), 0)
                .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<BrowserHostsViewModel>()
                .Property(command, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }

        /// <summary>
        /// ProvideValue reads the target from the context, so the target is set just for this call
        /// and cleared afterwards. For the toggle's IsChecked, for example, it holds
        /// ToggleButton.IsCheckedProperty only while that one binding is provided and is null
        /// before the next binding.
        /// </summary>
        private static BindingBase Provide(XamlIlContext.Context<SettingsView> context, CompiledBindingExtension extension, object targetProperty)
        {
            context.ProvideTargetProperty = targetProperty;
            BindingBase binding = extension.ProvideValue(context);
            context.ProvideTargetProperty = null;
            return binding;
        }
    }
}
