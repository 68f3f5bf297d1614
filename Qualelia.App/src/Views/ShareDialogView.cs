/*
 * Builds the share dialog's controls in code and binds them to view-model properties by path; the
 * sign-in, made and composing panels and their footer button rows show or hide on NeedsSignIn,
 * IsMade and IsComposing.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Qualelia.App.Controls;
using Qualelia.App.Resources;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

internal sealed partial class ShareDialogView : UserControl
{
    /// <summary>
    /// Named controls are registered in one NameScope, which is attached to the view and completed
    /// only after the whole tree is built.
    /// </summary>
    private void InitializeComponent()
    {
        var scope = new NameScope();

        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            scope.Register(name, element);
            return element;
        }

        Grid ButtonRow(string visiblePath)
        {
            var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 8 };
            row.Bind(IsVisibleProperty, new Binding(visiblePath));
            return row;
        }

        Border Warning(string name, string visiblePath, string textPath)
        {
            var border = new Border();
            border.Classes.Add("group");
            border.Classes.Add("padded");
            border.Bind(Border.BackgroundProperty, new DynamicResourceExtension("KpDangerTint"));
            border.Bind(IsVisibleProperty, new Binding(visiblePath));

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 8 };
            var icon = new KpIcon
            {
                Icon = "alert-triangle",
                Size = 14,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 0, 0),
            };
            icon.Bind(KpIcon.ForegroundProperty, new DynamicResourceExtension("KpDanger"));
            grid.Children.Add(icon);

            var text = Named(new TextBlock(), name);
            Grid.SetColumn(text, 1);
            text.Classes.Add("size-13");
            text.TextWrapping = TextWrapping.Wrap;
            text.Bind(Announcer.SaysProperty, new Binding(textPath));
            text.Bind(TextBlock.TextProperty, new Binding(textPath));
            grid.Children.Add(text);

            border.Child = grid;
            return border;
        }

        TextBlock Label(string text)
        {
            var label = new TextBlock { Text = text };
            label.Classes.Add("label");
            return label;
        }

        TextBlock Caption(string text)
        {
            var caption = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
            caption.Classes.Add("caption");
            return caption;
        }

        Monogram ItemMonogram()
        {
            var monogram = new Monogram { Size = 30, VerticalAlignment = VerticalAlignment.Center };
            monogram.Bind(Monogram.TitleProperty, new Binding("Title"));
            monogram.Bind(Monogram.IdProperty, new Binding("Id"));
            return monogram;
        }

        Styles.Add(new Style(s => s.OfType<ListBox>().Class("choice"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("KpBgApp")),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ItemsControl.ItemsPanelProperty, new FuncTemplate<Panel?>(BuildChoicePanel)),
            },
        });
        Styles.Add(new Style(s => s.OfType<ListBox>().Class("choice").Child().OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4, 8, 4)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            },
        });

        var dialog = Named(new Border(), "ShareDialog");
        dialog.Classes.Add("dialog");
        dialog.Bind(FormKeys.ConfirmProperty, new Binding("ConfirmCommand"));
        dialog.Bind(FormKeys.CancelProperty, new Binding("CancelCommand"));
        dialog.Bind(FormKeys.DraftProperty, new Binding("Draft"));
        KeyboardNavigation.SetTabNavigation(dialog, KeyboardNavigationMode.Cycle);
        dialog.Width = 440;
        dialog.MaxWidth = 440;
        dialog.HorizontalAlignment = HorizontalAlignment.Center;
        dialog.VerticalAlignment = VerticalAlignment.Center;
        Content = dialog;

        var dock = new DockPanel();
        dialog.Child = dock;

        // Footer: warnings and the action rows of each state.
        var footer = new StackPanel { Spacing = 12, Margin = new Thickness(0, 12, 0, 0) };
        DockPanel.SetDock(footer, Dock.Bottom);
        dock.Children.Add(footer);

        footer.Children.Add(Warning("Unavailable", "HasUnavailable", "Unavailable"));
        footer.Children.Add(Warning("ShareError", "HasShareError", "ShareError"));

        var signInRow = ButtonRow("NeedsSignIn");
        footer.Children.Add(signInRow);

        var cancelSignIn = Named(new Button(), "CancelSignIn");
        cancelSignIn.Classes.Add("ghost");
        cancelSignIn.Classes.Add("lg");
        cancelSignIn.Content = Strings.Cancel;
        cancelSignIn.Bind(Button.CommandProperty, new Binding("CancelCommand"));
        signInRow.Children.Add(cancelSignIn);

        var sendSignInLink = Named(new Button(), "SendSignInLink");
        Grid.SetColumn(sendSignInLink, 1);
        sendSignInLink.Classes.Add("primary");
        sendSignInLink.Classes.Add("lg");
        sendSignInLink.BindClass("busy", new Binding("SignIn.SendLinkCommand.IsRunning") { FallbackValue = false }, null);
        sendSignInLink.HorizontalAlignment = HorizontalAlignment.Stretch;
        sendSignInLink.HorizontalContentAlignment = HorizontalAlignment.Center;
        sendSignInLink.Bind(IsVisibleProperty, new Binding("SignIn.CanSendLink") { FallbackValue = false });
        sendSignInLink.Content = Strings.SendSignInLink;
        sendSignInLink.Bind(Button.CommandProperty, new Binding("SignIn.SendLinkCommand") { FallbackValue = null });
        signInRow.Children.Add(sendSignInLink);

        var sendSignInAgain = Named(new Button(), "SendSignInAgain");
        Grid.SetColumn(sendSignInAgain, 1);
        sendSignInAgain.Classes.Add("lg");
        sendSignInAgain.BindClass("busy", new Binding("SignIn.SendAgainCommand.IsRunning") { FallbackValue = false }, null);
        sendSignInAgain.HorizontalAlignment = HorizontalAlignment.Stretch;
        sendSignInAgain.HorizontalContentAlignment = HorizontalAlignment.Center;
        sendSignInAgain.Bind(IsVisibleProperty, new Binding("SignIn.LinkSent") { FallbackValue = false });
        sendSignInAgain.Content = Strings.SendAgain;
        sendSignInAgain.Bind(Button.CommandProperty, new Binding("SignIn.SendAgainCommand") { FallbackValue = null });
        signInRow.Children.Add(sendSignInAgain);

        var madeRow = ButtonRow("IsMade");
        footer.Children.Add(madeRow);

        var revoke = Named(new Button(), "RevokeSharedLink");
        revoke.Classes.Add("ghost");
        revoke.Classes.Add("lg");
        revoke.BindClass("busy", new Binding("RevokeCommand.IsRunning"), null);
        revoke.Content = Strings.RevokeLink;
        ToolTip.SetTip(revoke, Strings.RevokeTheLinkItStopsWorking);
        revoke.Bind(Button.CommandProperty, new Binding("RevokeCommand"));
        madeRow.Children.Add(revoke);

        var done = Named(new Button(), "DoneShare");
        Grid.SetColumn(done, 1);
        done.Classes.Add("primary");
        done.Classes.Add("lg");
        done.HorizontalAlignment = HorizontalAlignment.Stretch;
        done.HorizontalContentAlignment = HorizontalAlignment.Center;
        done.Content = Strings.Done;
        done.Bind(Button.CommandProperty, new Binding("DoneCommand"));
        madeRow.Children.Add(done);

        var composeRow = ButtonRow("IsComposing");
        footer.Children.Add(composeRow);

        var cancelShare = Named(new Button(), "CancelShare");
        cancelShare.Classes.Add("ghost");
        cancelShare.Classes.Add("lg");
        cancelShare.Content = Strings.Cancel;
        cancelShare.Bind(Button.CommandProperty, new Binding("CancelCommand"));
        composeRow.Children.Add(cancelShare);

        var createLink = new Button();
        createLink.Classes.Add("primary");
        createLink.Classes.Add("lg");
        createLink.BindClass("busy", new Binding("CreateLinkCommand.IsRunning"), null);
        Named(createLink, "CreateLink");
        Grid.SetColumn(createLink, 1);
        createLink.HorizontalAlignment = HorizontalAlignment.Stretch;
        createLink.HorizontalContentAlignment = HorizontalAlignment.Center;
        createLink.Bind(IsVisibleProperty, new Binding("!Failed"));
        createLink.Bind(Button.CommandProperty, new Binding("CreateLinkCommand"));
        AutomationProperties.SetName(createLink, Strings.CreateAndCopyLink);
        composeRow.Children.Add(createLink);

        var createContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        createLink.Content = createContent;

        var linkIcon = new KpIcon { Icon = "link", Size = 14 };
        linkIcon.Bind(IsVisibleProperty, new Binding("!CreateLinkCommand.IsRunning"));
        createContent.Children.Add(linkIcon);

        var spinner = new KpIcon { Icon = "refresh-cw", Size = 14 };
        spinner.Bind(IsVisibleProperty, new Binding("CreateLinkCommand.IsRunning"));
        spinner.BindClass("spinning", new Binding("CreateLinkCommand.IsRunning"), null);
        createContent.Children.Add(spinner);

        var createText = new TextBlock { Text = Strings.CreateAndCopyLink };
        createText.Bind(IsVisibleProperty, new Binding("!CreateLinkCommand.IsRunning"));
        createContent.Children.Add(createText);

        var creatingText = new TextBlock { Text = Strings.CreatingLink };
        creatingText.Bind(IsVisibleProperty, new Binding("CreateLinkCommand.IsRunning"));
        createContent.Children.Add(creatingText);

        var retry = Named(new Button(), "RetryShare");
        Grid.SetColumn(retry, 1);
        retry.Classes.Add("primary");
        retry.Classes.Add("lg");
        retry.BindClass("busy", new Binding("RetryCommand.IsRunning"), null);
        retry.HorizontalAlignment = HorizontalAlignment.Stretch;
        retry.HorizontalContentAlignment = HorizontalAlignment.Center;
        retry.Bind(IsVisibleProperty, new Binding("Failed"));
        retry.Content = Strings.TryAgain;
        retry.Bind(Button.CommandProperty, new Binding("RetryCommand"));
        composeRow.Children.Add(retry);

        // Body.
        var scroller = new ScrollViewer
        {
            Margin = new Thickness(-4, -4, -12, -4),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        dock.Children.Add(scroller);

        var body = new StackPanel { Margin = new Thickness(4, 4, 12, 4), Spacing = 12 };
        scroller.Content = body;

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        body.Children.Add(header);

        var headerIcon = new KpIcon { Icon = "link", Size = 16, Margin = new Thickness(0, 0, 8, 0) };
        Grid.SetColumn(headerIcon, 0);
        headerIcon.Bind(KpIcon.ForegroundProperty, new DynamicResourceExtension("KpTextMuted"));
        header.Children.Add(headerIcon);

        var title = new TextBlock { Text = Strings.ShareALink, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(title, 1);
        title.Classes.Add("dialog-title");
        header.Children.Add(title);

        var close = Named(new Button(), "CloseShare");
        Grid.SetColumn(close, 2);
        close.Classes.Add("icon");
        close.Classes.Add("ghost");
        close.Classes.Add("sm");
        ToolTip.SetTip(close, Strings.Close);
        AutomationProperties.SetName(close, Strings.Close);
        close.Bind(Button.CommandProperty, new Binding("CancelCommand"));
        close.Content = new KpIcon { Icon = "x", Size = 16 };
        header.Children.Add(close);

        // Sign-in state.
        var signIn = Named(new StackPanel { Spacing = 12 }, "ShareSignIn");
        signIn.Bind(IsVisibleProperty, new Binding("NeedsSignIn"));
        body.Children.Add(signIn);

        var needAccount = new TextBlock { Text = Strings.ShareLinksNeedAFreeQualeliaAccount, TextWrapping = TextWrapping.Wrap };
        needAccount.Classes.Add("row-title");
        signIn.Children.Add(needAccount);
        signIn.Children.Add(Caption(Strings.ShareLinksAccountExplanation));

        var accountSignIn = new AccountSignInView();
        accountSignIn.Bind(DataContextProperty, new Binding("SignIn"));
        signIn.Children.Add(accountSignIn);

        // Link made state.
        var made = Named(new StackPanel { Spacing = 12 }, "ShareMade");
        made.Bind(IsVisibleProperty, new Binding("IsMade"));
        body.Children.Add(made);

        var madeItem = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10 };
        made.Children.Add(madeItem);
        madeItem.Children.Add(ItemMonogram());

        var madeTitle = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(madeTitle, 1);
        madeTitle.Classes.Add("row-title");
        madeTitle.Bind(TextBlock.TextProperty, new Binding("Title"));
        madeItem.Children.Add(madeTitle);

        var linkBox = new Border();
        linkBox.Classes.Add("group");
        linkBox.Classes.Add("padded");
        made.Children.Add(linkBox);

        var linkGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 8 };
        linkBox.Child = linkGrid;

        var sharedLink = Named(new SelectableTextBlock(), "SharedLink");
        sharedLink.Classes.Add("mono");
        sharedLink.Classes.Add("size-12");
        sharedLink.TextWrapping = TextWrapping.Wrap;
        sharedLink.VerticalAlignment = VerticalAlignment.Center;
        AutomationProperties.SetName(sharedLink, Strings.ShareLink);
        sharedLink.Bind(TextBlock.TextProperty, new Binding("Link"));
        linkGrid.Children.Add(sharedLink);

        var copyLink = Named(new Button(), "CopySharedLink");
        Grid.SetColumn(copyLink, 1);
        copyLink.Classes.Add("sm");
        copyLink.VerticalAlignment = VerticalAlignment.Top;
        ToolTip.SetTip(copyLink, Strings.CopyTheValueTheClipboardClearsItself);
        AutomationProperties.SetName(copyLink, Strings.CopyLink);
        copyLink.Bind(Button.CommandProperty, new Binding("CopyLinkCommand"));
        var copyContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        copyContent.Children.Add(new KpIcon { Icon = "copy", Size = 14 });
        copyContent.Children.Add(new TextBlock { Text = Strings.Copy });
        copyLink.Content = copyContent;
        linkGrid.Children.Add(copyLink);

        var terms = new StackPanel { Spacing = 2 };
        made.Children.Add(terms);

        var sharedTerms = Named(new TextBlock(), "SharedTerms");
        sharedTerms.Classes.Add("size-13");
        sharedTerms.TextWrapping = TextWrapping.Wrap;
        sharedTerms.Bind(Announcer.SaysProperty, new Binding("Terms"));
        sharedTerms.Bind(TextBlock.TextProperty, new Binding("Terms"));
        terms.Children.Add(sharedTerms);

        var keyNote = Named(new TextBlock(), "SharedKeyNote");
        keyNote.Classes.Add("caption");
        keyNote.TextWrapping = TextWrapping.Wrap;
        keyNote.Text = Strings.CopyItNowQualeliaDoesntKeepTheKey;
        terms.Children.Add(keyNote);

        // Compose state.
        var compose = new StackPanel { Spacing = 12 };
        compose.Bind(IsVisibleProperty, new Binding("IsComposing"));
        body.Children.Add(compose);

        compose.Children.Add(Caption(Strings.EndToEndEncryptedTheKeyLivesX3e20ff));

        var composeItem = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 10 };
        compose.Children.Add(composeItem);
        composeItem.Children.Add(ItemMonogram());

        var shareWhat = Named(new TextBlock(), "ShareWhat");
        Grid.SetColumn(shareWhat, 1);
        shareWhat.Classes.Add("row-title");
        shareWhat.VerticalAlignment = VerticalAlignment.Center;
        shareWhat.TextTrimming = TextTrimming.CharacterEllipsis;
        shareWhat.Bind(TextBlock.TextProperty, new Binding("Title"));
        shareWhat.Bind(ToolTip.TipProperty, new Binding("TitleToolTip"));
        composeItem.Children.Add(shareWhat);

        var what = new StackPanel { Spacing = 6 };
        compose.Children.Add(what);
        what.Children.Add(Label(Strings.WhatToShare));

        var wholeItem = Named(new CheckBox(), "ShareWholeItem");
        wholeItem.Bind(ToggleButton.IsCheckedProperty, new Binding("ShareWholeItem"));
        wholeItem.Content = Strings.WholeItem;
        what.Children.Add(wholeItem);

        var fields = Named(new ItemsControl(), "ShareFields");
        fields.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fields"));
        fields.Margin = new Thickness(20, 0, 0, 0);
        fields.ItemTemplate = new FuncDataTemplate<ShareFieldChoice>((_, _) => BuildFieldChoice());
        what.Children.Add(fields);

        what.Children.Add(Caption(Strings.OneTimeCodesAndAttachmentsStay));

        var recipientPanel = new StackPanel { Spacing = 6 };
        compose.Children.Add(recipientPanel);

        var addRecipient = Named(new ToggleButton(), "AddRecipient");
        addRecipient.Classes.Add("ghost");
        addRecipient.Classes.Add("sm");
        addRecipient.HorizontalAlignment = HorizontalAlignment.Left;
        AutomationProperties.SetName(addRecipient, Strings.Recipient);
        recipientPanel.Children.Add(addRecipient);

        var toggleContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        addRecipient.Content = toggleContent;

        var collapsed = new KpIcon { Icon = "chevron-right", Size = 14 };
        collapsed.Bind(IsVisibleProperty, new Binding("!IsChecked") { Source = addRecipient });
        toggleContent.Children.Add(collapsed);

        var expanded = new KpIcon { Icon = "chevron-down", Size = 14 };
        expanded.Bind(IsVisibleProperty, new Binding("IsChecked") { Source = addRecipient });
        toggleContent.Children.Add(expanded);

        toggleContent.Children.Add(new TextBlock { Text = Strings.Recipient, VerticalAlignment = VerticalAlignment.Center });

        var recipient = Named(new TextBox(), "Recipient");
        AutomationProperties.SetName(recipient, Strings.Recipient);
        recipient.Bind(IsVisibleProperty, new Binding("IsChecked") { Source = addRecipient });
        ToolTip.SetTip(recipient, Strings.ForYourListOnlyNeverSent);
        recipient.Bind(TextBox.TextProperty, new Binding("Recipient"));
        recipient.MaxLength = 128;
        recipientPanel.Children.Add(recipient);

        var limits = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,10,*") };
        compose.Children.Add(limits);

        var expiresPanel = new StackPanel { Spacing = 6 };
        Grid.SetColumn(expiresPanel, 0);
        limits.Children.Add(expiresPanel);
        expiresPanel.Children.Add(Label(Strings.Expires));

        var expires = Named(new ListBox(), "Expires");
        AutomationProperties.SetName(expires, Strings.Expires);
        expires.Classes.Add("segmented");
        expires.Classes.Add("choice");
        expires.Bind(ItemsControl.ItemsSourceProperty, new Binding("ExpiryOptions"));
        expires.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedExpiry"));
        expires.ItemTemplate = new FuncDataTemplate<TimeSpan>((_, _) => BuildExpiryChoice());
        expiresPanel.Children.Add(expires);

        var viewsPanel = new StackPanel { Spacing = 6 };
        Grid.SetColumn(viewsPanel, 2);
        limits.Children.Add(viewsPanel);
        viewsPanel.Children.Add(Label(Strings.Views));

        var views = Named(new ListBox(), "Views");
        AutomationProperties.SetName(views, Strings.Views);
        views.Classes.Add("segmented");
        views.Classes.Add("choice");
        views.Bind(ItemsControl.ItemsSourceProperty, new Binding("ViewOptions"));
        views.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedViews"));
        viewsPanel.Children.Add(views);

        var requirePassphrase = Named(new CheckBox(), "RequirePassphrase");
        requirePassphrase.Bind(ToggleButton.IsCheckedProperty, new Binding("RequirePassphrase"));
        requirePassphrase.Content = Strings.RequireAPassphraseSentSeparately;
        compose.Children.Add(requirePassphrase);

        var passphrasePanel = new StackPanel { Spacing = 6 };
        passphrasePanel.Bind(IsVisibleProperty, new Binding("RequirePassphrase"));
        compose.Children.Add(passphrasePanel);
        passphrasePanel.Children.Add(Label(Strings.Passphrase));

        var passphrase = Named(new MaskedInput(), "SharePassphrase");
        passphrase.Classes.Add("size-14");
        passphrase.AllowsPaste = true;
        passphrase.Bind(MaskedInput.SinkProperty, new Binding("Passphrase"));
        passphrase.Bind(MaskedInput.MaskedLengthProperty, new Binding("Passphrase.MaskedLength"));
        ToolTip.SetTip(passphrase, Strings.NotStoredSendItAnotherWayThanXdd068f);
        AutomationProperties.SetName(passphrase, Strings.Passphrase);
        passphrase.Submitted += (_, _) => FormKeys.GetConfirm(dialog)?.Press();
        passphrasePanel.Children.Add(passphrase);

        var passphraseHint = new TextBlock { Text = Strings.AtLeast20CharactersSuchAsSixGeneratedWords };
        passphraseHint.Classes.Add("caption");
        passphrasePanel.Children.Add(passphraseHint);

        NameScope.SetNameScope(this, scope);
        scope.Complete();
    }
}
