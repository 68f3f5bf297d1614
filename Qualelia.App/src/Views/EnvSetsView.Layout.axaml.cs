/*
 * Builds this view's whole control tree in code rather than from markup, binding every part to the
 * data context by property-name strings. InitializeComponent makes one name scope, registers a
 * deferred row theme, adds the styles, and then builds a list/detail split whose left column lists
 * and searches environments. The right side stacks error and notice banners, the malformed-tag
 * fixer, the new-project form, the empty state and the selected project's content. Each of these
 * shows or hides itself from its own boolean binding. Named elements are registered into the
 * shared scope while the tree is built, and the scope is attached and completed only after every
 * registration has run.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views
{
    internal sealed partial class EnvSetsView : UserControl
    {
        /// <summary>
        /// Runs in a fixed order. Every Named call inside BuildSplit registers into this scope, and
        /// Complete seals it afterwards; a NameScope refuses new registrations once completed, so
        /// any named element must be created before the Complete call.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            Resources["PasteRow"] = BuildPasteRowTheme();
            AddStyles();
            Content = BuildSplit(nameScope);

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Style order matters here: when two styles set the same property with equal priority, the
        /// one added later wins. Each "shown" or "focused" style therefore comes after its "hidden"
        /// or "subtle" counterpart.
        /// </summary>
        private void AddStyles()
        {
            Styles.Add(new Style(x => x.OfType<TextBlock>().Class("flagged"))
            {
                Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("KpWarn")) },
            });

            // Row actions stay hidden until the row is hovered or focused.
            Styles.Add(new Style(x => x.OfType<Border>().Class("member-row").Descendant().OfType<StackPanel>().Class("row-actions"))
            {
                Setters = { new Setter(Visual.OpacityProperty, 0d) },
            });
            // Added after the rule that hides row actions, so hovering the row or focusing
            // anything inside it restores full opacity. The actions keep their layout space while
            // hidden because only opacity changes.
            Styles.Add(new Style(x => Selectors.Or(
                x.OfType<Border>().Class("member-row").Class(":pointerover").Descendant().OfType<StackPanel>().Class("row-actions"),
                x.OfType<Border>().Class("member-row").Class(":focus-within").Descendant().OfType<StackPanel>().Class("row-actions")))
            {
                Setters = { new Setter(Visual.OpacityProperty, 1d) },
            });

            // Inserted at this point, so the add-row border rules that follow override anything it
            // sets on the same properties.
            Styles.Add(LoadIncludedStyles());

            // The Template() step reaches into the MaskedInput's own template, so this depends on
            // the template containing a TextBlock.
            Styles.Add(new Style(x => x.OfType<Border>().Class("add-row").Descendant().OfType<MaskedInput>().Class("bare").Template().OfType<TextBlock>())
            {
                Setters = { new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left) },
            });
            // Matches by template part names, "PART_BorderElement" for TextBox and "Frame" for
            // MaskedInput, so renaming either part in a template silently stops this rule from
            // applying.
            Styles.Add(new Style(x => Selectors.Or(
                x.OfType<Border>().Class("add-row").Descendant().OfType<TextBox>().Class("bare").Template().OfType<Border>().Name("PART_BorderElement"),
                x.OfType<Border>().Class("add-row").Descendant().OfType<MaskedInput>().Class("bare").Template().OfType<Border>().Name("Frame")))
            {
                Setters = { new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("KpBorderSubtle")) },
            });
            // Same parts as the rule above, but with :focus, and added after it, so a focused bare
            // field in an add row shows the focus-ring brush instead of the subtle one.
            Styles.Add(new Style(x => Selectors.Or(
                x.OfType<Border>().Class("add-row").Descendant().OfType<TextBox>().Class("bare").Class(":focus").Template().OfType<Border>().Name("PART_BorderElement"),
                x.OfType<Border>().Class("add-row").Descendant().OfType<MaskedInput>().Class("bare").Class(":focus").Template().OfType<Border>().Name("Frame")))
            {
                Setters = { new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("KpFocusRing")) },
            });

            // Buttons with this class are invisible but still occupy space and can still be
            // clicked. They become visible only when the "drafting" class is also present, through
            // the later rule.
            Styles.Add(new Style(x => x.OfType<Button>().Class("quiet-until-draft"))
            {
                Setters = { new Setter(Visual.OpacityProperty, 0d) },
            });
            Styles.Add(new Style(x => x.OfType<Button>().Class("quiet-until-draft").Class("drafting"))
            {
                Setters = { new Setter(Visual.OpacityProperty, 1d) },
            });

            // An ARGB value with zero alpha gives a transparent brush rather than a null
            // background. In Avalonia a non-null background keeps the whole row hit-testable for
            // pointer hover.
            Styles.Add(new Style(x => x.OfType<FieldRow>().Class("variable-row"))
            {
                Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)) },
            });
            // Recolors only the template's TextBlock named "Label", so a flagged field row warns
            // on its label and not on its value.
            Styles.Add(new Style(x => x.OfType<FieldRow>().Class("flagged").Template().OfType<TextBlock>().Name("Label"))
            {
                Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("KpWarn")) },
            });

            // Forces an arrow cursor on accent link buttons used as table actions, overriding
            // whatever cursor the link class gives them.
            Styles.Add(new Style(x => x.OfType<Button>().Class("link").Class("accent").Class("table-action"))
            {
                Setters = { new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Arrow)) },
            });

            Styles.Add(new Style(x => x.OfType<Border>().Class("banner"))
            {
                Setters =
                {
                    new Setter(Border.CornerRadiusProperty, new DynamicResourceExtension("KpRadiusButton")),
                    new Setter(Border.PaddingProperty, new Thickness(12, 8, 12, 8)),
                },
            });
        }

        /// <summary>
        /// Registers the split as "Split". Its first child is the environments column and its
        /// second is the detail pane, and the pane needs the split itself to follow its stacked
        /// state.
        /// </summary>
        private ListDetail BuildSplit(INameScope nameScope)
        {
            var split = Named(nameScope, "Split", new ListDetail
            {
                ListWidth = 260,
                DetailLeast = 420,
            });
            // Shows the detail side when either flag is true. For example, with no selection but
            // IsAddingProject true, the detail still opens so the new-project card can appear.
            split.Bind(ListDetail.ShowsDetailProperty, new MultiBinding
            {
                Converter = BoolConverters.Or,
                Bindings = { new Binding("HasSelection"), new Binding("IsAddingProject") },
            });

            split.Children.Add(BuildEnvironmentsColumn(nameScope));
            split.Children.Add(BuildDetailPane(nameScope, split));
            return split;
        }

        private Border BuildEnvironmentsColumn(INameScope nameScope)
        {
            var title = Named(nameScope, "EnvironmentsTitle", new TextBlock
            {
                Text = Strings.EnvironmentsList,
                VerticalAlignment = VerticalAlignment.Center,
            });
            title.Classes.Add("list-title");

            // Shows the count label text from the data context next to the title.
            var count = new TextBlock
            {
                Margin = new Thickness(6, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The header grid's columns are "Auto,Auto,*,Auto": title in 0, count in 1, an empty
            // star column 2 that takes the spare width, and the menu button pushed to the right
            // edge in 3.
            Grid.SetColumn(count, 1);
            count.Classes.Add("size-11");
            count.Classes.Add("muted");
            count.Bind(TextBlock.TextProperty, new Binding("EnvironmentCountLabel"));

            // Opens below the button, right-aligned, which suits a button sitting at the header's
            // right edge.
            var menu = new ButtonMenu { Placement = PlacementMode.BottomEdgeAlignedRight };
            menu.Items.Add(Named(nameScope, "NewEnvironmentItem", MenuEntry(Strings.NewProjectLabel, "NewProjectCommand")));
            menu.Items.Add(Named(nameScope, "ImportEnvironmentItem", MenuEntry(Strings.ImportEnvLabel, "ImportEnvCommand")));

            var newMenu = Named(nameScope, "NewEnvironmentMenu", new Button
            {
                VerticalAlignment = VerticalAlignment.Center,
                Flyout = menu,
                Content = new KpIcon { Icon = "plus", Size = 16 },
            });
            Grid.SetColumn(newMenu, 3);
            newMenu.Classes.Add("icon");
            newMenu.Classes.Add("sm");
            // The same string serves as tooltip and accessible name, because the button shows only
            // an icon.
            ToolTip.SetTip(newMenu, Strings.NewEnvironmentOrImport);
            AutomationProperties.SetName(newMenu, Strings.NewEnvironmentOrImport);

            var header = new Grid
            {
                Height = 28,
                Margin = new Thickness(4, 0, 0, 0),
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
            };
            header.Children.Add(title);
            header.Children.Add(count);
            header.Children.Add(newMenu);

            var searchIcon = new KpIcon
            {
                Icon = "search",
                Size = 14,
                Margin = new Thickness(2, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            searchIcon.Bind(KpIcon.ForegroundProperty, new DynamicResourceExtension("KpTextMuted"));

            var search = Named(nameScope, "EnvironmentSearch", new TextBox
            {
                PlaceholderText = Strings.Search,
                InnerLeftContent = searchIcon,
            });
            search.Classes.Add("search");
            // Bound by path only. TextBox.Text binds two-way by default, so typing writes the
            // search text back to the data context.
            search.Bind(TextBox.TextProperty, new Binding("EnvironmentSearch"));
            AutomationProperties.SetName(search, Strings.SearchEnvironments);

            var top = new StackPanel
            {
                Margin = new Thickness(12, 8, 12, 8),
                Spacing = 8,
            };
            DockPanel.SetDock(top, Dock.Top);
            top.Children.Add(header);
            top.Children.Add(search);

            // Shares one Panel with the list and is added first, so the ListBox draws on top of
            // it. Whether it shows depends only on ShowNoEnvironmentMatches, not on the list's
            // item count.
            var noMatches = new TextBlock
            {
                Margin = new Thickness(16, 8, 16, 8),
                TextWrapping = TextWrapping.Wrap,
                Text = Strings.NoEnvironmentMatches,
            };
            noMatches.Classes.Add("caption");
            noMatches.Bind(Visual.IsVisibleProperty, new Binding("ShowNoEnvironmentMatches"));

            var rows = Named(nameScope, "EnvironmentRows", new ListBox
            {
                Padding = new Thickness(6, 0, 6, 6),
                ItemTemplate = new FuncDataTemplate<EnvListRow>((_, _) => BuildEnvironmentRow()),
            });
            AutomationProperties.SetName(rows, Strings.EnvironmentsList);
            rows.Classes.Add("rows");
            rows.Classes.Add("two-line");
            rows.Classes.Add("monograms");
            ScrollViewer.SetHorizontalScrollBarVisibility(rows, ScrollBarVisibility.Disabled);
            rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilteredEnvironments"));
            // SelectedItem binds two-way by default in Avalonia, so picking a row sets
            // SelectedEnvironment, and clearing it from the data context deselects the row.
            rows.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedEnvironment"));

            var list = new Panel();
            list.Children.Add(noMatches);
            list.Children.Add(rows);

            var dock = new DockPanel();
            dock.Children.Add(top);
            dock.Children.Add(list);

            // A ZIndex of 1 draws this column above siblings left at the default 0, including the
            // detail pane that is added after it.
            var column = Named(nameScope, "EnvironmentsColumn", new Border
            {
                ZIndex = 1,
                BorderThickness = new Thickness(0, 0, 1, 0),
                Child = dock,
            });
            column.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("KpBorderSubtle"));
            return column;
        }

        private DockPanel BuildDetailPane(INameScope nameScope, ListDetail split)
        {
            var backLabel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
            };
            backLabel.Children.Add(new KpIcon { Icon = "chevron-left", Size = 14 });
            backLabel.Children.Add(new TextBlock
            {
                Text = Strings.EnvironmentsList,
                VerticalAlignment = VerticalAlignment.Center,
            });

            var back = Named(nameScope, "BackToEnvironments", new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(24, 12, 0, 0),
                Content = backLabel,
            });
            back.Classes.Add("ghost");
            back.Classes.Add("sm");
            back.Bind(Button.CommandProperty, new Binding("ClearSelectionCommand"));
            // The binding's Source is the constant list title, and StringFormat wraps it with the
            // back-to pattern. The accessible name therefore names where the button goes, while
            // the visible label stays just the title.
            back.Bind(AutomationProperties.NameProperty, new Binding
            {
                Source = Strings.EnvironmentsList,
                StringFormat = Strings.BackToValue,
            });

            var backBar = new Border { Child = back };
            DockPanel.SetDock(backBar, Dock.Top);
            // Binds against the split control, not the data context, so the back bar appears only
            // when the split reports a stacked layout. This is when list and detail cannot sit
            // side by side.
            backBar.Bind(Visual.IsVisibleProperty, new Binding("IsStacked") { Source = split });

            // Draws in this order: error banner, notice banner, tag problems, new-project card,
            // empty state, project content. Each toggles its own visibility, so several can show
            // at once and the StackPanel simply collapses the hidden ones.
            var sections = new StackPanel { Spacing = 16 };
            Grid.SetColumn(sections, 0);
            // Only the error banner passes true for scrollIntoView. The notice banner leaves the
            // flag unset.
            sections.Children.Add(BuildBanner("alert-triangle", "KpDangerTint", "KpDanger", "HasEnvError", "EnvError", true));
            sections.Children.Add(BuildBanner("info", "KpBgHover", "KpTextSecondary", "HasNotice", "Notice", false));
            sections.Children.Add(BuildTagProblems(nameScope));
            sections.Children.Add(BuildNewProjectCard(nameScope));
            sections.Children.Add(BuildEmptyState());
            sections.Children.Add(BuildProjectContent());

            var body = new Grid { Margin = new Thickness(24, 20, 24, 20) };
            // The star column is capped at 760, so on wide windows the content stops growing and
            // stays at the left. The second column is zero pixels wide and holds nothing.
            body.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star),
                MaxWidth = 760,
            });
            body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Pixel) });
            body.Children.Add(sections);

            // Disabling horizontal scrolling limits the body to the viewport width, which lets the
            // wrapping TextBlocks in the banners and forms actually wrap.
            var scroller = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = body,
            };

            var pane = new DockPanel();
            pane.Children.Add(backBar);
            pane.Children.Add(scroller);
            return pane;
        }

        /// <summary>
        /// The string arguments are resource keys (background and icon brush) and binding paths
        /// (visibility and message), resolved against the banner's inherited data context. A wrong
        /// path does not throw and just yields no value.
        /// </summary>
        private static Border BuildBanner(string icon, string backgroundKey, string iconBrushKey, string visiblePath, string messagePath, bool scrollIntoView)
        {
            var glyph = new KpIcon
            {
                Icon = icon,
                Size = 14,
                Margin = new Thickness(0, 2, 8, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
            glyph.Bind(KpIcon.ForegroundProperty, new DynamicResourceExtension(iconBrushKey));

            var message = new TextBlock { TextWrapping = TextWrapping.Wrap };
            MachineRuns.SetInText(message, true);
            Grid.SetColumn(message, 1);
            // The same message path feeds both the announcer property and the visible text, so the
            // two always carry the same message.
            message.Bind(Announcer.SaysProperty, new Binding(messagePath));
            message.Bind(TextBlock.TextProperty, new Binding(messagePath));
            message.Classes.Add("size-13");
            message.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("KpTextSecondary"));

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            grid.Children.Add(glyph);
            grid.Children.Add(message);

            var banner = new Border { Child = grid };
            banner.Classes.Add("banner");
            banner.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));
            if (scrollIntoView)
            {
                // Set only when requested. Nothing resets the attached value, because each banner
                // is newly built.
                ShowInView.SetScrolls(banner, true);
            }
            banner.Bind(Border.BackgroundProperty, new DynamicResourceExtension(backgroundKey));
            return banner;
        }

        private Border BuildTagProblems(INameScope nameScope)
        {
            // Registered as "MalformedTags". Its panel and each row come from builder methods
            // called once per realization, so every item gets fresh controls.
            var malformedTags = Named(nameScope, "MalformedTags", new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel?>(() => BuildTagProblemsPanel()),
                ItemTemplate = new FuncDataTemplate<EnvTagProblemRow>((_, _) => BuildTagProblemRow()),
            });
            malformedTags.Bind(ItemsControl.ItemsSourceProperty, new Binding("MalformedTags"));

            var suggestions = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildTagSuggestion()),
            };
            // A plain list of strings, each rendered with the suggestion template.
            suggestions.Bind(ItemsControl.ItemsSourceProperty, new Binding("TagSuggestions"));

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            actions.Children.Add(CommandButton(Strings.Cancel, "CancelTagFixCommand", "sm", "ghost"));
            actions.Children.Add(CommandButton(Strings.ChangeTag, "ConfirmTagFixCommand", "sm", "primary"));

            // Visible only while IsFixingTag is true, inside a group that is itself visible only
            // when HasMalformedTags is true. Both must hold for the fix controls to show.
            var tagFix = new StackPanel { Spacing = 8 };
            tagFix.Bind(Visual.IsVisibleProperty, new Binding("IsFixingTag"));
            ShowInView.SetOnShow(tagFix, true);
            // The form keys point at the same two commands as the Cancel and Change buttons below,
            // so the keyboard route and the buttons trigger identical actions.
            tagFix.Bind(FormKeys.ConfirmProperty, new Binding("ConfirmTagFixCommand"));
            tagFix.Bind(FormKeys.CancelProperty, new Binding("CancelTagFixCommand"));
            tagFix.Children.Add(suggestions);
            tagFix.Children.Add(actions);

            var content = new StackPanel { Spacing = 10 };
            content.Children.Add(malformedTags);
            content.Children.Add(tagFix);

            var group = new Border { Child = content };
            group.Classes.Add("group");
            group.Classes.Add("padded");
            group.Bind(Visual.IsVisibleProperty, new Binding("HasMalformedTags"));
            return group;
        }

        /// <summary>
        /// Static because it touches no instance state. The name scope is passed in only to
        /// register the error text as "NewProjectProblem".
        /// </summary>
        private static Border BuildNewProjectCard(INameScope nameScope)
        {
            var heading = new TextBlock { Text = Strings.NewProject };
            heading.Classes.Add("dialog-title");

            var intro = new TextBlock { Text = Strings.AProjectIsTheItemsInYourX9f49b8, TextWrapping = TextWrapping.Wrap };
            intro.Classes.Add("caption");
            MachineRuns.SetInText(intro, true);

            var nameLabel = new TextBlock { Text = Strings.ProjectName };
            nameLabel.Classes.Add("label");

            var projectName = new TextBox
            {
                PlaceholderText = "billing-api",
                Width = 240,
            };
            projectName.Classes.Add("mono");
            // Two-way by default, so the typed name reaches NewProjectName. CreateProjectCommand
            // then reads it from the data context, not from this control.
            projectName.Bind(TextBox.TextProperty, new Binding("NewProjectName"));
            AutomationProperties.SetName(projectName, Strings.ProjectName);

            var nameRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
            };
            nameRow.Children.Add(projectName);
            nameRow.Children.Add(CommandButton(Strings.Cancel, "CancelNewProjectCommand", "ghost"));
            nameRow.Children.Add(CommandButton(Strings.Create, "CreateProjectCommand", "primary"));

            // Visibility, announced text and displayed text all come from the data context. Both
            // HasNewProjectError and NewProjectError must be kept in step for the message to
            // appear correctly.
            var problem = Named(nameScope, "NewProjectProblem", new TextBlock { TextWrapping = TextWrapping.Wrap });
            ShowInView.SetScrolls(problem, true);
            problem.Classes.Add("caption");
            problem.Classes.Add("danger");
            problem.Bind(Visual.IsVisibleProperty, new Binding("HasNewProjectError"));
            problem.Bind(Announcer.SaysProperty, new Binding("NewProjectError"));
            problem.Bind(TextBlock.TextProperty, new Binding("NewProjectError"));

            var form = new StackPanel { Spacing = 8 };
            form.Children.Add(heading);
            form.Children.Add(intro);
            form.Children.Add(nameLabel);
            form.Children.Add(nameRow);
            form.Children.Add(problem);

            var card = new Border { Child = form };
            card.Classes.Add("card");
            card.Classes.Add("filled");
            // The card shows whenever IsAddingProject is true, regardless of selection. Project
            // content is hidden in the same state, so the two never show together.
            card.Bind(Visual.IsVisibleProperty, new Binding("IsAddingProject"));
            ShowInView.SetOnShow(card, true);
            card.Bind(FormKeys.ConfirmProperty, new Binding("CreateProjectCommand"));
            card.Bind(FormKeys.CancelProperty, new Binding("CancelNewProjectCommand"));
            // The draft binding is given to FormKeys along with the confirm and cancel commands,
            // on the whole card rather than on the text box.
            card.Bind(FormKeys.DraftProperty, new Binding("NewProjectDraft"));
            return card;
        }

        private static EmptyState BuildEmptyState()
        {
            // Uses the same command as the header menu's first entry, so both start the same flow.
            // Its accessible name is set separately from its visible label.
            var newProject = CommandButton(Strings.NewProjectLabel, "NewProjectCommand", "sm");
            AutomationProperties.SetName(newProject, Strings.NewProject);

            var startActions = new WrapPanel
            {
                ItemSpacing = 8,
                LineSpacing = 8,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            // The "!" prefix negates the bound boolean, so these start buttons hide while the
            // new-project card is open and cannot start a second one.
            startActions.Bind(Visual.IsVisibleProperty, new Binding("!IsAddingProject"));
            startActions.Children.Add(newProject);
            startActions.Children.Add(CommandButton(Strings.ImportEnvLabel, "ImportEnvCommand", "sm"));

            var learnMoreText = new TextBlock
            {
                MaxWidth = 320,
                TextWrapping = TextWrapping.Wrap,
                Text = Strings.AProjectIsTheItemsInYourX4fbb7f,
            };
            learnMoreText.Classes.Add("size-13");
            MachineRuns.SetInText(learnMoreText, true);
            // Passes a fixed sample string to MachineRuns along with enabling it on this text.
            MachineRuns.SetWords(learnMoreText, "qualelia env set billing-api STRIPE_KEY");

            // Clicking opens the flyout below the button. No command is bound, so the button does
            // nothing else.
            var learnMore = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Content = Strings.LearnMore,
                Flyout = new Flyout
                {
                    Placement = PlacementMode.Bottom,
                    Content = learnMoreText,
                },
            };
            learnMore.Classes.Add("link");
            AutomationProperties.SetName(learnMore, Strings.LearnMoreAboutProjects);

            var content = new StackPanel
            {
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            content.Children.Add(startActions);
            content.Children.Add(learnMore);

            var emptyState = new EmptyState
            {
                Icon = "layers",
                Text = Strings.NoProjectsYet,
                Content = content,
            };
            // Visibility depends only on ShowEmptyState, independently of the list column's
            // no-matches text.
            emptyState.Bind(Visual.IsVisibleProperty, new Binding("ShowEmptyState"));
            return emptyState;
        }

        private ContentControl BuildProjectContent()
        {
            var project = new ContentControl();
            // Content is the selected project object itself. The template added below turns an
            // EnvProjectViewModel into its detail controls.
            project.Bind(ContentControl.ContentProperty, new Binding("SelectedProject"));
            // Visible only when a project is selected and no new project is being added. For
            // example, HasSelection true with IsAddingProject true hides the project and shows the
            // card instead.
            project.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings = { new Binding("HasSelection"), new Binding("!IsAddingProject") },
            });
            project.DataTemplates.Add(new FuncDataTemplate<EnvProjectViewModel>((_, _) => BuildProjectDetail()));
            return project;
        }

        /// <summary>
        /// Binds the entry's Command by path against the data context it inherits from the menu.
        /// </summary>
        private static MenuItem MenuEntry(object header, string commandPath)
        {
            var item = new MenuItem { Header = header };
            item.Bind(MenuItem.CommandProperty, new Binding(commandPath));
            return item;
        }

        /// <summary>
        /// Classes are added in the order given, and an empty params list gives a button with no
        /// classes. Content is set before the command binding, and the command path is resolved
        /// against the inherited data context.
        /// </summary>
        private static Button CommandButton(object content, string commandPath, params string[] classes)
        {
            var button = new Button();
            foreach (var name in classes)
            {
                button.Classes.Add(name);
            }
            button.Content = content;
            button.Bind(Button.CommandProperty, new Binding(commandPath));
            return button;
        }

        /// <summary>
        /// Sets Name and registers it in the shared scope, then returns the same element so
        /// construction can stay inline. Names must be unique within the scope and must be
        /// registered before InitializeComponent completes it.
        /// </summary>
        private static T Named<T>(INameScope nameScope, string name, T element) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }
    }
}
