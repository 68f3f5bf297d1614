/*
 * Builds, in code, the visual tree for one recommendation row: a FieldRow whose header holds a
 * selection checkbox, a disclosure toggle, kind, key and caption text and a set of action buttons,
 * followed by a list of keys and a form for moving the keys to a stage. Every changing value is
 * attached through BindTo with a compiled path from PathOf, so the row follows whatever item is
 * its data context. Named children go into a name scope taken from the service provider, or into a
 * new scope attached to the row when none is supplied. Key items are built by BuildKeyItem through
 * a KeyItemServices provider, which swaps in the template's own name scope and forwards every
 * other service request.
 */
#pragma warning disable 436 // suppress type conflicts with types included implicitly by Xaml
using System;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Platform;
using Avalonia.Rendering.Composition;
using Avalonia.Rendering.Composition.Animations;
using Avalonia.Styling;
using CompiledAvaloniaXaml;
using Strings = Qualelia.App.Resources.Strings;

namespace Qualelia.App.Views
{
    internal sealed partial class RecommendationsView : global::Avalonia.Controls.UserControl
    {
        private partial class RowTemplates
        {
            /// <summary>
            /// Returns the root FieldRow. serviceProvider may be null, and the null-conditional
            /// lookup then yields no scope, so the fallback below applies.
            /// </summary>
            public static unsafe object BuildRecommendationRow(global::System.IServiceProvider serviceProvider)
            {
                var row = new global::Qualelia.App.Controls.FieldRow();
                var nameScope = serviceProvider?.GetService(typeof(INameScope)) as INameScope;
                // Without a supplied scope, a new one is created and attached to the row, so the
                // Register calls below always have a target. With a supplied scope, the names go
                // into the caller's scope instead.
                if (nameScope == null)
                {
                    nameScope = new NameScope();
                    NameScope.SetNameScope(row, nameScope);
                }

                row.Classes.Add("wide");
                BindTo(row, AutomationProperties.NameProperty, PathOf(XamlIlHelpers.nlu()));

                var content = new StackPanel { Spacing = 8d };
                row.Content = content;

                // Header line of the recommendation
                var header = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
                    ColumnSpacing = 8d,
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu)
                };
                // The header's background brush has an alpha byte of zero, so it draws nothing but
                // still takes pointer hits across the whole grid, including the empty space in the
                // star column.
                header.Classes.Add("opens-item");
                content.Children.Add(header);

                var select = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                header.Children.Add(select);
                BindTo(select, ToggleButton.IsCheckedProperty, PathOf(XamlIlHelpers.nlx()));
                // The checkbox's visibility does not come from the item. The binding walks up to
                // the nearest RecommendationsView, casts that view's DataContext to
                // RecommendationsViewModel and reads one property, so a single view-wide value
                // shows or hides the checkbox on every row.
                BindTo(select, Visual.IsVisibleProperty, new CompiledBindingPathBuilder()
                    .Ancestor(typeof(RecommendationsView), 0)
                    .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<global::Qualelia.App.ViewModels.RecommendationsViewModel>()
                    .Property(XamlIlHelpers.nll(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                BindTo(select, InputElement.IsEnabledProperty, PathOf(XamlIlHelpers.nlz()));
                // The nmb value is put into the localized Strings.SelectValue as its {0} argument.
                // The same nmb path feeds the accessible names of the disclosure and of every
                // action button, so each control names the recommendation it acts on.
                BindTo(select, AutomationProperties.NameProperty, PathOf(XamlIlHelpers.nmb()), Strings.SelectValue);

                var disclosure = new ToggleButton { VerticalAlignment = VerticalAlignment.Center };
                header.Children.Add(disclosure);
                // Column layout is 0 for the checkbox (the default, since it is never set), 1 for
                // the disclosure, 2 for the details and 3 for the actions. Only column 2 is
                // star-sized, so it takes any leftover width.
                Grid.SetColumn(disclosure, 1);
                disclosure.Classes.Add("disclosure");
                BindTo(disclosure, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nmd()));
                BindTo(disclosure, ToggleButton.IsCheckedProperty, PathOf(XamlIlHelpers.nmg()));
                ToolTip.SetTip(disclosure, Strings.ShowEachKey);
                BindTo(disclosure, AutomationProperties.NameProperty, PathOf(XamlIlHelpers.nmb()), Strings.ShowEachKeyInValue);

                // Both chevrons sit in one Panel, and exactly one is visible at a time. The
                // collapsed icon binds to the negation of nmg and the expanded icon to nmg itself.
                // For example, when nmg is true the chevron-down icon shows, the chevron-right
                // icon hides, and the keys list further down is visible.
                var chevrons = new Panel();
                disclosure.Content = chevrons;

                var collapsedIcon = new global::Qualelia.App.Controls.KpIcon { Icon = "chevron-right", Size = 14d };
                chevrons.Children.Add(collapsedIcon);
                BindTo(collapsedIcon, Visual.IsVisibleProperty, new CompiledBindingPathBuilder()
                    .Not()
                    .Property(XamlIlHelpers.nmg(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());

                var expandedIcon = new global::Qualelia.App.Controls.KpIcon { Icon = "chevron-down", Size = 14d };
                chevrons.Children.Add(expandedIcon);
                BindTo(expandedIcon, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nmg()));

                var details = new StackPanel { Spacing = 2d, VerticalAlignment = VerticalAlignment.Center };
                header.Children.Add(details);
                Grid.SetColumn(details, 2);
                BindTo(details, ToolTip.TipProperty, PathOf(XamlIlHelpers.nmi()));

                var titleLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d };
                details.Children.Add(titleLine);

                var tokenKind = new TextBlock
                {
                    Name = "RecommendationTokenKind",
                    FontWeight = FontWeight.Medium,
                    VerticalAlignment = VerticalAlignment.Center
                };
                titleLine.Children.Add(tokenKind);
                // The text block is registered under its Name, so it can be found through the
                // scope chosen above.
                nameScope.Register("RecommendationTokenKind", tokenKind);
                tokenKind.Classes.Add("size-13");
                tokenKind.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("KpTextPrimary"));
                // The path reads three properties in turn, each through an INotifyPropertyChanged
                // accessor, so a change at any step updates the text. Its first step, nmk, is also
                // the ItemsSource of the keys list.
                BindTo(tokenKind, TextBlock.TextProperty, PathOf(XamlIlHelpers.nmk(), XamlIlHelpers.nmm(), XamlIlHelpers.nmo()));
                BindTo(tokenKind, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nmq()));

                var key = new TextBlock
                {
                    Name = "RecommendationKey",
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                titleLine.Children.Add(key);
                nameScope.Register("RecommendationKey", key);
                key.Classes.Add("size-13");
                // BindClass adds the "mono" class while the bound value is true and removes it
                // otherwise. It uses the same nmq path that controls the kind label's visibility,
                // so the key switches to the mono style exactly when the kind label is shown.
                key.BindClass("mono", new CompiledBindingExtension(PathOf(XamlIlHelpers.nmq())), null);
                BindTo(key, TextBlock.TextProperty, PathOf(XamlIlHelpers.nms()));
                key.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("KpTextPrimary"));

                var dismissedChip = new Border
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock { Text = Strings.Dismissed }
                };
                titleLine.Children.Add(dismissedChip);
                dismissedChip.Classes.Add("chip");
                dismissedChip.Classes.Add("outline");
                dismissedChip.Classes.Add("state");
                // The dismissed chip shares the nmu path with the Review again button. The
                // checkbox's enabled state and the three other action buttons share nlz, so each
                // group appears or disappears together.
                BindTo(dismissedChip, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nmu()));

                var caption = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
                details.Children.Add(caption);
                caption.Classes.Add("caption");
                // The caption turns mono from the same nmd value that shows the disclosure toggle.
                caption.BindClass("mono", new CompiledBindingExtension(PathOf(XamlIlHelpers.nmd())), null);
                BindTo(caption, TextBlock.TextProperty, PathOf(XamlIlHelpers.nmw()));

                var actions = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8d,
                    VerticalAlignment = VerticalAlignment.Center
                };
                header.Children.Add(actions);
                Grid.SetColumn(actions, 3);

                var moveToFields = new Button { Content = Strings.MoveToFields };
                actions.Children.Add(moveToFields);
                moveToFields.Classes.Add("sm");
                // The format gives each row's button its own automation id. For example, an nmb
                // value of "abc" produces "MoveToFields:abc".
                BindTo(moveToFields, AutomationProperties.AutomationIdProperty, PathOf(XamlIlHelpers.nmb()), "MoveToFields:{0}");
                BindTo(moveToFields, AutomationProperties.NameProperty, PathOf(XamlIlHelpers.nmb()), Strings.MoveTheKeysOfValueToFields);
                BindTo(moveToFields, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nlz()));
                BindTo(moveToFields, Button.CommandProperty, PathOf(XamlIlHelpers.nmy()));

                var moveToStage = new Button { Content = Strings.MoveToStage };
                actions.Children.Add(moveToStage);
                moveToStage.Classes.Add("sm");
                BindTo(moveToStage, AutomationProperties.NameProperty, PathOf(XamlIlHelpers.nmb()), Strings.MoveTheKeysOfValueToAStage);
                BindTo(moveToStage, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nlz()));
                BindTo(moveToStage, Button.CommandProperty, PathOf(XamlIlHelpers.nna()));

                var dismiss = new Button { Content = Strings.Dismiss };
                actions.Children.Add(dismiss);
                dismiss.Classes.Add("sm");
                dismiss.Classes.Add("ghost");
                dismiss.Classes.Add("on-point");
                BindTo(dismiss, AutomationProperties.NameProperty, PathOf(XamlIlHelpers.nmb()), Strings.DismissValue);
                BindTo(dismiss, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nlz()));
                BindTo(dismiss, Button.CommandProperty, PathOf(XamlIlHelpers.nnc()));

                var reviewAgain = new Button { Content = Strings.ReviewAgain };
                actions.Children.Add(reviewAgain);
                reviewAgain.Classes.Add("sm");
                reviewAgain.Classes.Add("ghost");
                BindTo(reviewAgain, AutomationProperties.NameProperty, PathOf(XamlIlHelpers.nmb()), Strings.ReviewValueAgain);
                BindTo(reviewAgain, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nmu()));
                BindTo(reviewAgain, Button.CommandProperty, PathOf(XamlIlHelpers.nne()));

                // Keys of the recommendation, shown when expanded
                var keys = new ItemsControl
                {
                    Name = "RecommendationKeys",
                    Margin = new Thickness(32d, 0d, 0d, 0d),
                    ItemTemplate = new FuncDataTemplate<global::Qualelia.App.ViewModels.NoteKeyRow>(
                        (_, templateScope) => (Control)BuildKeyItem(new KeyItemServices(serviceProvider, templateScope)))
                };
                // Each key item is built by BuildKeyItem with a provider that wraps the row's
                // serviceProvider and the template's own scope. Names registered inside an item
                // therefore land in that item's scope and not in the row's scope.
                content.Children.Add(keys);
                nameScope.Register("RecommendationKeys", keys);
                BindTo(keys, ItemsControl.ItemsSourceProperty, PathOf(XamlIlHelpers.nmk()));
                // The keys list is tied to the same nmg value as the disclosure toggle, so
                // toggling the disclosure shows or hides the list.
                BindTo(keys, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nmg()));

                // Form to move the keys to a stage
                var stageForm = new Border();
                content.Children.Add(stageForm);
                stageForm.Classes.Add("form");
                // The form's visibility comes from nnn. Its FormKeys Confirm and Cancel properties
                // bind to nnp and nnr, the same paths as the Move and Cancel buttons below, so
                // both routes reach the same commands.
                BindTo(stageForm, Visual.IsVisibleProperty, PathOf(XamlIlHelpers.nnn()));
                global::Qualelia.App.Controls.ShowInView.SetOnShow(stageForm, true);
                BindTo(stageForm, global::Qualelia.App.Controls.FormKeys.ConfirmProperty, PathOf(XamlIlHelpers.nnp()));
                BindTo(stageForm, global::Qualelia.App.Controls.FormKeys.CancelProperty, PathOf(XamlIlHelpers.nnr()));

                var formContent = new StackPanel { Spacing = 8d };
                stageForm.Child = formContent;

                var stageLabel = new TextBlock { Text = Strings.StageLabel };
                stageLabel.Classes.Add("label");
                formContent.Children.Add(stageLabel);

                var stage = new ComboBox { Name = "RecommendationStage", MinWidth = 200d };
                formContent.Children.Add(stage);
                nameScope.Register("RecommendationStage", stage);
                BindTo(stage, ItemsControl.ItemsSourceProperty, PathOf(XamlIlHelpers.nnu()));
                // No binding mode is set here, so SelectedItemProperty's own default mode decides
                // whether a choice flows back to nnx.
                BindTo(stage, SelectingItemsControl.SelectedItemProperty, PathOf(XamlIlHelpers.nnx()));
                // The accessible name is a fixed localized label with no per-row format.
                AutomationProperties.SetName(stage, Strings.StageLabel);

                var stageCaption = new TextBlock { TextWrapping = TextWrapping.Wrap };
                formContent.Children.Add(stageCaption);
                stageCaption.Classes.Add("caption");
                BindTo(stageCaption, TextBlock.TextProperty, PathOf(XamlIlHelpers.noa()));

                var formButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d };
                formContent.Children.Add(formButtons);

                var cancel = new Button { Content = Strings.Cancel };
                formButtons.Children.Add(cancel);
                cancel.Classes.Add("sm");
                cancel.Classes.Add("ghost");
                BindTo(cancel, Button.CommandProperty, PathOf(XamlIlHelpers.nnr()));

                var move = new Button { Content = Strings.Move };
                formButtons.Children.Add(move);
                move.Classes.Add("sm");
                move.Classes.Add("primary");
                BindTo(move, Button.CommandProperty, PathOf(XamlIlHelpers.nnp()));

                return row;
            }

            /// <summary>
            /// Chains one Inpc-accessed step per argument, left to right. For example, PathOf(a, b,
            /// c) binds to a.b.c on the data context. An empty argument list builds a path with no
            /// steps.
            /// </summary>
            private static CompiledBindingPath PathOf(params IPropertyInfo[] properties)
            {
                var builder = new CompiledBindingPathBuilder();
                foreach (var property in properties)
                {
                    builder = builder.Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor);
                }
                return builder.Build();
            }

            /// <summary>
            /// The stringFormat is applied only when one is given, so calls without a format bind
            /// the raw value. The binding has no explicit source, so it resolves against the
            /// target's data context.
            /// </summary>
            private static void BindTo(AvaloniaObject target, AvaloniaProperty property, CompiledBindingPath path, string stringFormat = null)
            {
                var binding = new CompiledBindingExtension(path);
                if (stringFormat != null)
                {
                    binding.StringFormat = stringFormat;
                }
                target.Bind(property, binding);
            }
        }

        /// <summary>
        /// Provides services to templated key items. It answers name-scope requests itself and
        /// passes every other request on to the parent provider.
        /// </summary>
        private sealed class KeyItemServices : global::System.IServiceProvider
        {
            private readonly global::System.IServiceProvider _parentServiceProvider;
            private readonly INameScope _nameScope;

            public KeyItemServices(
                global::System.IServiceProvider parentServiceProvider,
                INameScope nameScope
            )
            {
                _parentServiceProvider = parentServiceProvider;
                _nameScope = nameScope;
            }

            /// <summary>
            /// Only an INameScope request gets _nameScope. Any other type goes to the parent, and
            /// the result is null when there is no parent.
            /// </summary>
            public object GetService(global::System.Type serviceType)
            {
                return serviceType switch
                {
                    _ when serviceType == typeof(INameScope) => _nameScope,
                    _ => _parentServiceProvider?.GetService(serviceType)
                };
            }
        }
    }
}
