/*
 * Builds in code the item template for the recommendations list: each item becomes a checkbox
 * holding a horizontal stack with a styled label and a caption, all bound to the item's data
 * context. A second builder returns an empty grouped-rows container. Both private helpers work on
 * one shared context, and InpcPath builds a single-step path read through property-change
 * notification.
 */
using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Qualelia.App.Controls;
using Qualelia.App.ViewModels;
namespace Qualelia.App.Views;
internal sealed partial class RecommendationsView : UserControl
{
	private partial class RowTemplates
	{
		public static object BuildKeyItem(IServiceProvider serviceProvider)
		{
			CompiledAvaloniaXaml.XamlIlContext.Context<RecommendationsView> context = CreateContext(serviceProvider);
			CheckBox checkBox = new CheckBox();
			context.IntermediateRoot = checkBox;
			BindCompiled(context, checkBox, ToggleButton.IsCheckedProperty, InpcPath(CompiledAvaloniaXaml.XamlIlHelpers.nnh()));
			// Enabled state is not read from the item itself but from the nearest ItemsControl
			// ancestor's data context cast to RecommendationRow, so every checkbox in that group
			// follows one group-level property.
			BindCompiled(context, checkBox, InputElement.IsEnabledProperty, new CompiledBindingPathBuilder()
				.Ancestor(typeof(ItemsControl), 0)
				.Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
				.TypeCast<RecommendationRow>()
				.Property(CompiledAvaloniaXaml.XamlIlHelpers.nlz(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
				.Build());
			// The automation name uses the same path as the visible label below, so screen readers
			// announce the displayed text.
			BindCompiled(context, checkBox, AutomationProperties.NameProperty, InpcPath(CompiledAvaloniaXaml.XamlIlHelpers.nnj()));

			StackPanel stackPanel = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				Spacing = 8.0
			};
			checkBox.Content = stackPanel;

			TextBlock labelText = new TextBlock();
			stackPanel.Children.Add(labelText);
			labelText.Classes.Add("mono");
			labelText.Classes.Add("size-13");
			BindCompiled(context, labelText, TextBlock.TextProperty, InpcPath(CompiledAvaloniaXaml.XamlIlHelpers.nnj()));
			labelText.VerticalAlignment = VerticalAlignment.Center;

			TextBlock captionText = new TextBlock();
			stackPanel.Children.Add(captionText);
			captionText.Classes.Add("caption");
			BindCompiled(context, captionText, TextBlock.TextProperty, InpcPath(CompiledAvaloniaXaml.XamlIlHelpers.nmo()));
			// Visibility has its own binding, so hiding the caption does not depend on its text.
			BindCompiled(context, captionText, Visual.IsVisibleProperty, InpcPath(CompiledAvaloniaXaml.XamlIlHelpers.nnl()));
			captionText.VerticalAlignment = VerticalAlignment.Center;

			return checkBox;
		}

		public static object BuildGroupedRows(IServiceProvider serviceProvider)
		{
			return new GroupedRows();
		}

		private static CompiledBindingPath InpcPath(IPropertyInfo property)
		{
			return new CompiledBindingPathBuilder()
				.Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
				.Build();
		}

		private static void BindCompiled(CompiledAvaloniaXaml.XamlIlContext.Context<RecommendationsView> context, AvaloniaObject target, AvaloniaProperty property, CompiledBindingPath path)
		{
			// The target property is set only while ProvideValue runs, then cleared so a later
			// binding does not inherit it.
			context.ProvideTargetProperty = property;
			CompiledBinding binding = new CompiledBindingExtension(path).ProvideValue(context);
			context.ProvideTargetProperty = null;
			target.Bind(property, binding);
		}
	}
}
