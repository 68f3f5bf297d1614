/*
 * Builds the whole security page in code as a scroll viewer around one vertical stack of sections,
 * each bound by path to properties and commands on the inherited DataContext. Every block is shown
 * or hidden by its own boolean binding (ShowsHeader, IsEmpty, HasConflictedCopies and so on), so
 * the view keeps no state and only reflects what the view model exposes. Named elements are
 * gathered in a single name scope, which is attached to the control and completed only after
 * everything is built. Small helpers create headed sections, two-column "wide" rows and bound
 * action buttons. Local styles make wide rows drop their label and show "on-point" buttons only on
 * hover or focus.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>The recommendations page: an actionable list of findings with
/// one-click actions.</summary>
internal sealed partial class RecommendationsView : UserControl
{
    /// <summary>
    /// Children go into a vertical StackPanel, so the order of the Add calls below is the on-screen
    /// order. That order is: header, vault title, empty state, device changes, key file, password
    /// protection, status message, note keys, lost tags, password groups, reminder groups and other
    /// vaults.
    /// </summary>
    private void BuildLayout()
    {
        // Every Named and ActionButton call registers into this scope. The scope is attached to
        // the control and completed only at the very end.
        var names = new NameScope();

        // Reaches into the FieldRow template and hides its part named Label, but only for rows
        // with the "wide" class that WideRow creates.
        Styles.Add(new Style(x => x.OfType<FieldRow>().Class("wide").Template().OfType<TextBlock>().Name("Label"))
        {
            Setters = { new Setter(Visual.IsVisibleProperty, false) }
        });
        // With the label hidden, the content presenter is moved to column 0 and spans two columns,
        // so the row's content takes the full width.
        Styles.Add(new Style(x => x.OfType<FieldRow>().Class("wide").Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters =
            {
                new Setter(Grid.ColumnProperty, 0),
                new Setter(Grid.ColumnSpanProperty, 2)
            }
        });
        // Opacity is used instead of IsVisible. The button keeps its space, so the row does not
        // reflow when it appears, and it can still take keyboard focus.
        Styles.Add(new Style(x => x.OfType<FieldRow>().Class("wide").Descendant().OfType<Button>().Class("on-point"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 0d) }
        });
        // Either pointer-over or focus-within on the wide row brings the on-point buttons back.
        // Tabbing onto a hidden button therefore reveals it.
        Styles.Add(new Style(x => Selectors.Or(
            x.OfType<FieldRow>().Class("wide").Class(":pointerover").Descendant().OfType<Button>().Class("on-point"),
            x.OfType<FieldRow>().Class("wide").Class(":focus-within").Descendant().OfType<Button>().Class("on-point")))
        {
            Setters = { new Setter(Visual.OpacityProperty, 1d) }
        });
        // The default page padding for the standalone page.
        Styles.Add(new Style(x => x.OfType<StackPanel>().Class("page"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(32, 12, 32, 24)) }
        });
        // Matches only when "under" is also set. It is added after the plain page style so it wins
        // when both match, removing the side padding.
        Styles.Add(new Style(x => x.OfType<StackPanel>().Class("page").Class("under"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0, 12, 0, 0)) }
        });

        var page = new StackPanel { Classes = { "sections", "page" } };
        // IsEmbedded toggles the "under" class, which switches between the two margin styles
        // above.
        page.BindClass("under", new Binding("IsEmbedded"), null);
        // The whole page scrolls as one unit, and each list below grows in place inside it.
        Content = new ScrollViewer { Content = page };

        // Header: title, intro with "learn more" flyout, and the vault picker.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 12 };
        // When ShowsHeader is false, the title, intro, learn-more link and vault picker are hidden
        // together.
        header.Bind(Visual.IsVisibleProperty, new Binding("ShowsHeader"));

        // The intro is trimmed with an ellipsis instead of wrapping. It shares a WrapPanel with
        // the link, so on narrow widths the link moves to the next line.
        var intro = Named(names, "SecurityIntro", new TextBlock
        {
            Classes = { "caption" },
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Text = Strings.CheckedOnThisComputerNothingChangesUntilYouChoose
        });

        var learnMore = Named(names, "LearnMoreRecommendations", new Button
        {
            Classes = { "link" },
            VerticalAlignment = VerticalAlignment.Center,
            Content = Strings.LearnMore,
            Flyout = new Flyout
            {
                Placement = PlacementMode.Bottom,
                Content = new StackPanel
                {
                    MaxWidth = 320,
                    Spacing = 8,
                    Children =
                    {
                        SmallText(Strings.KeysLeftInNotesPasswordsThatAreXc4a5b0),
                        SmallText(Strings.EachValueBecomesAProtectedFieldNamedX966a34),
                        SmallText(Strings.ReplaceAWeakOrReusedPasswordOnX22ee0c),
                        SmallText(Strings.ReplaceAnItemBeforeItExpires)
                    }
                }
            }
        });
        // The accessible name is more specific than the visible "learn more" text, so a screen
        // reader can tell this link apart from others.
        AutomationProperties.SetName(learnMore, Strings.LearnMoreAboutRecommendations);

        // Goes into column 0, the star column, and takes whatever width the picker leaves.
        header.Children.Add(new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new TextBlock { Classes = { "h1" }, Text = Strings.Security },
                new WrapPanel { ItemSpacing = 8, Children = { intro, learnMore } }
            }
        });

        // The combo box takes its items from Vaults. Its selection is bound to SelectedVault,
        // which Avalonia binds two-way by default, so picking a vault writes back to the view
        // model.
        var vault = Named(names, "SecurityVault", new ComboBox { MinWidth = 140 });
        AutomationProperties.SetName(vault, Strings.VaultLabel);
        vault.Bind(ItemsControl.ItemsSourceProperty, new Binding("Vaults"));
        vault.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedVault"));

        var vaultPicker = new StackPanel
        {
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Children =
            {
                new TextBlock { Classes = { "label" }, Text = Strings.VaultLabel },
                vault
            }
        };
        // Column 1 is the Auto column, so the picker sits at the right edge, sized to its content.
        Grid.SetColumn(vaultPicker, 1);
        // Visibility is independent of ShowsHeader. The picker can be hidden while the title stays
        // visible.
        vaultPicker.Bind(Visual.IsVisibleProperty, new Binding("ShowsVaultPicker"));
        header.Children.Add(vaultPicker);
        page.Children.Add(header);

        var vaultTitle = new TextBlock { Classes = { "dialog-title" } };
        // Heading level 2 places the vault title between the page title and the level-3 section
        // headings for assistive technology.
        AutomationProperties.SetHeadingLevel(vaultTitle, 2);
        vaultTitle.Bind(TextBlock.TextProperty, new Binding("VaultTitle"));
        // Shown only when ShowsAllVaults is true, the same flag that shows the other-vault checks
        // at the bottom.
        vaultTitle.Bind(Visual.IsVisibleProperty, new Binding("ShowsAllVaults"));
        page.Children.Add(vaultTitle);

        // The empty-state block is bound to IsEmpty on its own. It does not compute anything from
        // the sections around it.
        var empty = Named(names, "RecommendationsEmpty", new EmptyState
        {
            Icon = "shield-check",
            Text = Strings.NoKeysFoundInNotesNoWeakX50d3ee
        });
        empty.Bind(Visual.IsVisibleProperty, new Binding("IsEmpty"));
        page.Children.Add(empty);

        // Changes from another device.
        var conflictedCopies = Named(names, "ConflictedCopiesList", new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildConflictedCopiesPanel),
            ItemTemplate = new FuncDataTemplate<ConflictedCopyRow>(BuildConflictedCopyRow)
        });
        // The rows and their panel come from BuildConflictedCopiesPanel and
        // BuildConflictedCopyRow, one row per ConflictedCopyRow item.
        conflictedCopies.Bind(ItemsControl.ItemsSourceProperty, new Binding("ConflictedCopies"));
        // Section adds the level-3 heading and group border and ties the whole block's visibility
        // to HasConflictedCopies.
        page.Children.Add(Section(Strings.ChangesFromAnotherDevice, "HasConflictedCopies", conflictedCopies));

        // Fragile key file.
        var fragileText = new TextBlock
        {
            Classes = { "size-13" },
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        MachineRuns.SetInText(fragileText, true);
        // The foreground follows the KpTextSecondary resource as an observable, so it updates when
        // the theme resource changes.
        fragileText.Bind(TextBlock.ForegroundProperty, fragileText.GetResourceObservable("KpTextSecondary"));
        fragileText.Bind(TextBlock.TextProperty, new Binding("FragileKeyFileMessage"));

        // Dismiss and Review again each have their own visibility flag. Dismiss also carries
        // "on-point", so inside the wide row it appears only on hover or focus.
        var fragileActions = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                ActionButton(names, "DismissFragileKeyFile", Strings.Dismiss, "CanDismissFragileKeyFile",
                    "DismissFragileKeyFileCommand", "sm", "ghost", "on-point"),
                ActionButton(names, "ReviewFragileKeyFileAgain", Strings.ReviewAgain, "CanReviewFragileKeyFileAgain",
                    "ReviewFragileKeyFileAgainCommand", "sm", "ghost")
            }
        };
        // WideRow puts every child in one grid. Without this column, the actions would overlap the
        // text in column 0.
        Grid.SetColumn(fragileActions, 1);

        // The name is registered on the Section panel, so finding FieldRowCard-style names returns
        // the whole block, heading included.
        page.Children.Add(Named(names, "FragileKeyFileCard",
            Section(Strings.KeyFile, "ShowsFragileKeyFile", WideRow(fragileText, fragileActions))));

        // Password protection (key derivation settings).
        var olderSettings = new TextBlock
        {
            Classes = { "size-13" },
            TextWrapping = TextWrapping.Wrap,
            Text = Strings.ThisVaultProtectsItsPasswordWithOlderSettings
        };
        olderSettings.Bind(TextBlock.ForegroundProperty, olderSettings.GetResourceObservable("KpTextSecondary"));

        var keyDerivationSummary = new TextBlock { Classes = { "caption" }, TextWrapping = TextWrapping.Wrap };
        keyDerivationSummary.Bind(TextBlock.TextProperty, new Binding("KeyDerivationSummary"));

        // The confirmation text is visible only while IsConfirmingStrengthen is true. It forms the
        // middle step between asking and strengthening.
        var strengthenConfirmation = Named(names, "StrengthenConfirmation", new TextBlock
        {
            Classes = { "size-13" },
            TextWrapping = TextWrapping.Wrap
        });
        strengthenConfirmation.Bind(TextBlock.ForegroundProperty, strengthenConfirmation.GetResourceObservable("KpTextPrimary"));
        strengthenConfirmation.Bind(TextBlock.TextProperty, new Binding("StrengthenConfirmationText"));
        strengthenConfirmation.Bind(Visual.IsVisibleProperty, new Binding("IsConfirmingStrengthen"));

        // A two-step flow. AskStrengthen shows on CanAskStrengthen, and while confirming, Cancel
        // and the final Strengthen share the IsConfirmingStrengthen flag. The ask button and the
        // confirm button carry the same label but bind to different commands.
        var strengthenDetails = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                olderSettings,
                keyDerivationSummary,
                strengthenConfirmation,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        ActionButton(names, "AskStrengthen", Strings.Strengthen, "CanAskStrengthen",
                            "AskStrengthenCommand", "sm"),
                        ActionButton(names, "CancelStrengthen", Strings.Cancel, "IsConfirmingStrengthen",
                            "CancelStrengthenCommand", "sm", "ghost"),
                        ActionButton(names, "Strengthen", Strings.Strengthen, "IsConfirmingStrengthen",
                            "StrengthenCommand", "sm")
                    }
                }
            }
        };

        var keyDerivationActions = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                ActionButton(names, "DismissKeyDerivation", Strings.Dismiss, "CanDismissKeyDerivation",
                    "DismissKeyDerivationCommand", "sm", "ghost", "on-point"),
                ActionButton(names, "ReviewKeyDerivationAgain", Strings.ReviewAgain, "CanReviewKeyDerivationAgain",
                    "ReviewKeyDerivationAgainCommand", "sm", "ghost")
            }
        };
        // As with the key file actions, column 1 keeps these buttons out of the main column.
        Grid.SetColumn(keyDerivationActions, 1);

        page.Children.Add(Named(names, "KeyDerivationCard",
            Section(Strings.PasswordProtection, "ShowsKeyDerivation", WideRow(strengthenDetails, keyDerivationActions))));

        // Status message, also announced to screen readers.
        var message = Named(names, "RecommendationsMessage", new TextBlock
        {
            Classes = { "caption" },
            TextWrapping = TextWrapping.Wrap
        });
        message.Bind(Visual.IsVisibleProperty, new Binding("HasMessage"));
        // The announcement and the visible text are bound to the same Message path, so what is
        // heard always matches what is shown.
        message.Bind(Announcer.SaysProperty, new Binding("Message"));
        message.Bind(TextBlock.TextProperty, new Binding("Message"));
        message.Bind(TextBlock.ForegroundProperty, message.GetResourceObservable("KpTextSecondary"));
        page.Children.Add(message);

        // Keys left in notes, with bulk selection.
        var noteKeysHeading = new TextBlock
        {
            Classes = { "section-heading" },
            VerticalAlignment = VerticalAlignment.Center,
            Text = Strings.KeysLeftInNotes
        };
        AutomationProperties.SetHeadingLevel(noteKeysHeading, 3);

        // These buttons pass null as the visibility path, so they never hide themselves. Only the
        // panel's HasSelectableRecommendations binding decides whether they appear.
        var bulkActions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children =
            {
                ActionButton(names, "SelectAllRecommendations", Strings.SelectAll, null, "SelectAllCommand", "sm", "ghost"),
                ActionButton(names, "MoveSelected", Strings.MoveSelected, null, "MoveSelectedCommand", "sm")
            }
        };
        // Places the bulk actions in the Auto column, right of the heading, inside the grid
        // defined below.
        Grid.SetColumn(bulkActions, 1);
        bulkActions.Bind(Visual.IsVisibleProperty, new Binding("HasSelectableRecommendations"));

        var recommendationRows = Named(names, "RecommendationRows", new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildRecommendationsPanel),
            ItemTemplate = new FuncDataTemplate<RecommendationRow>(BuildRecommendationRow)
        });
        recommendationRows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Recommendations"));

        var noteKeysCard = Named(names, "NoteKeysCard", new StackPanel
        {
            Classes = { "section" },
            Children =
            {
                new Grid
                {
                    // The heading defaults to column 0, the star column, and bulkActions was set
                    // to column 1 above.
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = { noteKeysHeading, bulkActions }
                },
                new Border { Classes = { "group" }, Child = recommendationRows }
            }
        });
        // This card is built by hand instead of through Section because its heading row also holds
        // the bulk actions, so its visibility is bound here directly.
        noteKeysCard.Bind(Visual.IsVisibleProperty, new Binding("HasRecommendations"));
        page.Children.Add(noteKeysCard);

        // Project tags dropped.
        var lostTagRows = Named(names, "LostTagRows", new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildLostTagsPanel),
            ItemTemplate = new FuncDataTemplate<LostTagRow>(BuildLostTagRow)
        });
        lostTagRows.Bind(ItemsControl.ItemsSourceProperty, new Binding("LostTags"));
        // A plain Section: the heading, the group border and the HasLostTags visibility.
        page.Children.Add(Named(names, "LostTagsCard",
            Section(Strings.ProjectTagsDropped, "HasLostTags", lostTagRows)));

        // Added straight to the page without a Section heading or group border. Only the list's
        // own visibility binding controls it.
        var passwordGroups = Named(names, "PasswordGroups", new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildPasswordGroupsPanel),
            ItemTemplate = new FuncDataTemplate<PasswordGroup>(BuildPasswordGroup)
        });
        passwordGroups.Bind(ItemsControl.ItemsSourceProperty, new Binding("PasswordGroups"));
        passwordGroups.Bind(Visual.IsVisibleProperty, new Binding("HasPasswordGroups"));
        page.Children.Add(passwordGroups);

        // Same pattern as the password groups: no Section wrapper, with visibility driven by
        // HasReminderGroups.
        var reminderGroups = Named(names, "ReminderGroups", new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(BuildReminderGroupsPanel),
            ItemTemplate = new FuncDataTemplate<ReminderGroup>(BuildReminderGroup)
        });
        reminderGroups.Bind(ItemsControl.ItemsSourceProperty, new Binding("ReminderGroups"));
        reminderGroups.Bind(Visual.IsVisibleProperty, new Binding("HasReminderGroups"));
        page.Children.Add(reminderGroups);

        // Each item in OtherVaults is typed as RecommendationsViewModel, the same kind of view
        // model that drives this page, and is rendered by BuildOtherVaultCheck.
        var otherVaultsChecks = Named(names, "OtherVaultsChecks", new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<RecommendationsViewModel>(BuildOtherVaultCheck)
        });
        otherVaultsChecks.Bind(ItemsControl.ItemsSourceProperty, new Binding("OtherVaults"));
        // Shares ShowsAllVaults with the vault title, so both appear and disappear together.
        otherVaultsChecks.Bind(Visual.IsVisibleProperty, new Binding("ShowsAllVaults"));
        page.Children.Add(otherVaultsChecks);

        // The scope is attached only after every element has been registered.
        NameScope.SetNameScope(this, names);
        // After Complete, the scope stops accepting registrations. Any Named call must therefore
        // happen before this line.
        names.Complete();
    }

    /// <summary>
    /// Sets Name and registers it in one step so the element and the scope agree. Names must be
    /// unique within the scope, because NameScope rejects a second element under an existing name.
    /// </summary>
    private static T Named<T>(INameScope names, string name, T element) where T : StyledElement
    {
        element.Name = name;
        names.Register(name, element);
        return element;
    }

    /// <summary>
    /// Used for the learn-more flyout paragraphs. The wrapping takes effect against the flyout
    /// panel's MaxWidth of 320.
    /// </summary>
    private static TextBlock SmallText(string? text) =>
        new() { Classes = { "size-13" }, TextWrapping = TextWrapping.Wrap, Text = text };

    /// <summary>
    /// Builds a section with a level-3 heading and a "group" border around the body. The whole
    /// panel's visibility is bound to the given path, so an empty section disappears together with
    /// its heading.
    /// </summary>
    private static StackPanel Section(string? heading, string isVisiblePath, Control body)
    {
        var section = new StackPanel { Classes = { "section" } };
        section.Bind(Visual.IsVisibleProperty, new Binding(isVisiblePath));

        var title = new TextBlock { Classes = { "section-heading" }, Text = heading };
        AutomationProperties.SetHeadingLevel(title, 3);

        section.Children.Add(title);
        section.Children.Add(new Border { Classes = { "group" }, Child = body });
        return section;
    }

    /// <summary>
    /// Builds a two-column grid (star, then Auto) inside a "wide" FieldRow. The caller must put the
    /// actions in column 1, because both children otherwise default to column 0 and overlap.
    /// </summary>
    private static FieldRow WideRow(Control main, Control actions) =>
        new()
        {
            Classes = { "wide" },
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 12,
                Children = { main, actions }
            }
        };

    /// <summary>
    /// Creates and registers a named button, adds the given style classes and binds Command by
    /// path. When isVisiblePath is null, no visibility binding is made, so the button stays visible
    /// whenever its parent is.
    /// </summary>
    private static Button ActionButton(INameScope names, string name, object? content, string? isVisiblePath,
        string commandPath, params string[] classes)
    {
        var button = Named(names, name, new Button { Content = content });
        button.Classes.AddRange(classes);
        // A null path skips the binding entirely instead of binding to an empty path.
        if (isVisiblePath is not null)
            button.Bind(Visual.IsVisibleProperty, new Binding(isVisiblePath));
        button.Bind(Button.CommandProperty, new Binding(commandPath));
        return button;
    }
}
