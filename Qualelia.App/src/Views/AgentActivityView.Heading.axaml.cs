/*
 * Builds the agent activity section's control tree in code: a Panel holding a status TextBlock and
 * a two-column Grid that contains an icon and a caption. Each element is added to its parent and
 * pushed onto the shared context before its properties and bindings are set. It is then popped and
 * ended, so the context's parent stack always names the element being configured. Every binding
 * comes from ProvideBinding, which sets the context's target property around each compiled-binding
 * lookup.
 */
using Avalonia.Controls;
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using Qualelia.App.Controls;

namespace Qualelia.App.Views;

internal sealed partial class AgentActivityView : UserControl
{
    private partial class HeadingTemplate
    {
        public static object BuildHeading(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);
            var root = new Panel();
            // The root is stored on the context before any child exists, so the context holds it
            // for the whole build.
            context.IntermediateRoot = root;
            ((ISupportInitialize)root).BeginInit();
            context.PushParent(root);

            var sectionText = new TextBlock();
            ((ISupportInitialize)sectionText).BeginInit();
            root.Children.Add(sectionText);
            context.PushParent(sectionText);
            sectionText.Classes.Add("row-section");
            // Text and visibility read different accessors (XamlIlHelpers.jss() and
            // XamlIlHelpers.jsu()).
            sectionText.Bind(TextBlock.TextProperty, ProvideBinding(context, TextBlock.TextProperty, XamlIlHelpers.jss()));
            sectionText.Bind(Visual.IsVisibleProperty, ProvideBinding(context, Visual.IsVisibleProperty, XamlIlHelpers.jsu()));
            context.PopParent();
            ((ISupportInitialize)sectionText).EndInit();

            var activityGrid = new Grid();
            ((ISupportInitialize)activityGrid).BeginInit();
            root.Children.Add(activityGrid);
            context.PushParent(activityGrid);
            // The Auto column sizes to the 14-unit icon, and the Star column takes the remaining
            // width, so the caption wraps there with 8 units of spacing.
            activityGrid.ColumnDefinitions = new ColumnDefinitions{new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)), new ColumnDefinition(new GridLength(1d, GridUnitType.Star))};
            activityGrid.ColumnSpacing = 8d;
            // The grid's visibility and the icon's spinning class, set further down, both use
            // XamlIlHelpers.jsw(), so the row shows and spins on one source value.
            activityGrid.Bind(Visual.IsVisibleProperty, ProvideBinding(context, Visual.IsVisibleProperty, XamlIlHelpers.jsw()));

            var icon = new KpIcon();
            ((ISupportInitialize)icon).BeginInit();
            activityGrid.Children.Add(icon);
            context.PushParent(icon);
            icon.Icon = "refresh-cw";
            icon.Size = 14d;
            icon.VerticalAlignment = VerticalAlignment.Center;
            // The target property is set only while the resource is resolved and is cleared
            // afterwards, so later lookups never see it.
            context.ProvideTargetProperty = KpIcon.ForegroundProperty;
            var foreground = new DynamicResourceExtension("KpTextMuted").ProvideValue(context);
            context.ProvideTargetProperty = null;
            // Bound rather than assigned, so the foreground follows changes to the KpTextMuted
            // resource.
            icon.Bind(KpIcon.ForegroundProperty, foreground);
            icon.BindClass("spinning", ProvideBinding(context, "class:spinning", XamlIlHelpers.jsw()), null);
            context.PopParent();
            ((ISupportInitialize)icon).EndInit();

            var captionText = new TextBlock();
            ((ISupportInitialize)captionText).BeginInit();
            activityGrid.Children.Add(captionText);
            context.PushParent(captionText);
            // The icon never sets a column, so it stays in column 0.
            Grid.SetColumn(captionText, 1);
            captionText.Classes.Add("caption");
            captionText.TextWrapping = TextWrapping.Wrap;
            captionText.Bind(TextBlock.TextProperty, ProvideBinding(context, TextBlock.TextProperty, XamlIlHelpers.jss()));
            context.PopParent();
            ((ISupportInitialize)captionText).EndInit();

            // Pops the grid, and then the root, matching the earlier pushes.
            context.PopParent();
            ((ISupportInitialize)activityGrid).EndInit();
            context.PopParent();
            ((ISupportInitialize)root).EndInit();
            return root;
        }

        private static CompiledBinding ProvideBinding(XamlIlContext.Context<AgentActivityView> context, object targetProperty, IPropertyInfo property)
        {
            // Builds a one-step path read through an INPC accessor, so the target updates when the
            // source raises PropertyChanged; targetProperty is typed object so that it accepts the
            // "class:spinning" string as well as a property.
            var extension = new CompiledBindingExtension(new CompiledBindingPathBuilder().Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
            context.ProvideTargetProperty = targetProperty;
            var binding = extension.ProvideValue(context);
            context.ProvideTargetProperty = null;
            return binding;
        }
    }
}
