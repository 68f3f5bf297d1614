/*
 * Builds the dialog in code, with visibility and commands bound by name to the data context, so it
 * switches between the preview and received states.
 */
namespace Qualelia.App.Views {
    using Avalonia;
    using Avalonia.Automation;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Qualelia.App.Controls;
    using Qualelia.App.Resources;
    using Qualelia.App.ViewModels;

    internal sealed partial class ReceiveShareView : UserControl {
        /// <summary>
        /// Named controls are registered in one scope, which is attached and completed only after
        /// the whole tree exists.
        /// </summary>
        private void InitializeComponent() {
            var scope = new NameScope();

            var dialog = new Border();
            Content = dialog;
            dialog.Name = "ReceiveDialog";
            scope.Register("ReceiveDialog", dialog);
            dialog.Classes.Add("dialog");
            dialog.Bind(FormKeys.ConfirmProperty, new Binding("ConfirmCommand"));
            dialog.Bind(FormKeys.CancelProperty, new Binding("CloseCommand"));
            KeyboardNavigation.SetTabNavigation(dialog, KeyboardNavigationMode.Cycle);
            dialog.Width = 480;
            dialog.MaxWidth = 480;
            dialog.HorizontalAlignment = HorizontalAlignment.Center;
            dialog.VerticalAlignment = VerticalAlignment.Center;

            var layout = new DockPanel();
            dialog.Child = layout;

            // Footer: error, actions
            var footer = new StackPanel();
            layout.Children.Add(footer);
            DockPanel.SetDock(footer, Dock.Bottom);
            footer.Spacing = 12;
            footer.Margin = new Thickness(0, 12, 0, 0);

            var errorBox = new Border();
            footer.Children.Add(errorBox);
            errorBox.Classes.Add("group");
            errorBox.Classes.Add("padded");
            errorBox.Bind(Border.BackgroundProperty, errorBox.GetResourceObservable("KpDangerTint"));
            errorBox.Bind(IsVisibleProperty, new Binding("HasError"));

            var errorGrid = new Grid();
            errorBox.Child = errorGrid;
            errorGrid.ColumnDefinitions = new ColumnDefinitions("Auto,*");
            errorGrid.ColumnSpacing = 8;

            var errorIcon = new KpIcon();
            errorGrid.Children.Add(errorIcon);
            errorIcon.Icon = "alert-triangle";
            errorIcon.Size = 14;
            errorIcon.VerticalAlignment = VerticalAlignment.Top;
            errorIcon.Margin = new Thickness(0, 2, 0, 0);
            errorIcon.Bind(KpIcon.ForegroundProperty, errorIcon.GetResourceObservable("KpDanger"));

            var errorText = new TextBlock();
            errorGrid.Children.Add(errorText);
            Grid.SetColumn(errorText, 1);
            errorText.Name = "ReceiveError";
            scope.Register("ReceiveError", errorText);
            errorText.Classes.Add("size-13");
            errorText.TextWrapping = TextWrapping.Wrap;
            errorText.Bind(Announcer.SaysProperty, new Binding("Error"));
            errorText.Bind(TextBlock.TextProperty, new Binding("Error"));

            var openActions = new Grid();
            footer.Children.Add(openActions);
            openActions.ColumnDefinitions = new ColumnDefinitions("Auto,*");
            openActions.ColumnSpacing = 8;
            openActions.Bind(IsVisibleProperty, new Binding("!IsOpened"));

            var closeReceive = new Button();
            openActions.Children.Add(closeReceive);
            closeReceive.Name = "CloseReceive";
            scope.Register("CloseReceive", closeReceive);
            closeReceive.Classes.Add("ghost");
            closeReceive.Classes.Add("lg");
            closeReceive.Content = Strings.Close;
            closeReceive.Bind(Button.CommandProperty, new Binding("CloseCommand"));

            var openReceived = new Button();
            openActions.Children.Add(openReceived);
            openReceived.Name = "OpenReceived";
            scope.Register("OpenReceived", openReceived);
            Grid.SetColumn(openReceived, 1);
            openReceived.Classes.Add("primary");
            openReceived.Classes.Add("lg");
            openReceived.BindClass("busy", new Binding("OpenCommand.IsRunning"), null);
            openReceived.HorizontalAlignment = HorizontalAlignment.Stretch;
            openReceived.HorizontalContentAlignment = HorizontalAlignment.Center;
            openReceived.Bind(IsVisibleProperty, new Binding("OffersOpen"));
            openReceived.Bind(ContentControl.ContentProperty, new Binding("OpenLabel"));
            openReceived.Bind(Button.CommandProperty, new Binding("OpenCommand"));

            var signInActions = new Panel();
            openActions.Children.Add(signInActions);
            Grid.SetColumn(signInActions, 1);
            signInActions.Bind(IsVisibleProperty, new Binding("NeedsSignIn"));

            var sendSignInLink = new Button();
            signInActions.Children.Add(sendSignInLink);
            sendSignInLink.Name = "ReceiveSendSignInLink";
            scope.Register("ReceiveSendSignInLink", sendSignInLink);
            sendSignInLink.Classes.Add("primary");
            sendSignInLink.Classes.Add("lg");
            sendSignInLink.BindClass("busy", new Binding("SignIn.SendLinkCommand.IsRunning") { FallbackValue = "False" }, null);
            sendSignInLink.HorizontalAlignment = HorizontalAlignment.Stretch;
            sendSignInLink.HorizontalContentAlignment = HorizontalAlignment.Center;
            sendSignInLink.Bind(IsVisibleProperty, new Binding("SignIn.CanSendLink") { FallbackValue = "False" });
            sendSignInLink.Content = Strings.SendSignInLink;
            sendSignInLink.Bind(Button.CommandProperty, new Binding("SignIn.SendLinkCommand") { FallbackValue = null });

            var sendSignInAgain = new Button();
            signInActions.Children.Add(sendSignInAgain);
            sendSignInAgain.Name = "ReceiveSendSignInAgain";
            scope.Register("ReceiveSendSignInAgain", sendSignInAgain);
            sendSignInAgain.Classes.Add("lg");
            sendSignInAgain.BindClass("busy", new Binding("SignIn.SendAgainCommand.IsRunning") { FallbackValue = "False" }, null);
            sendSignInAgain.HorizontalAlignment = HorizontalAlignment.Stretch;
            sendSignInAgain.HorizontalContentAlignment = HorizontalAlignment.Center;
            sendSignInAgain.Bind(IsVisibleProperty, new Binding("SignIn.LinkSent") { FallbackValue = "False" });
            sendSignInAgain.Content = Strings.SendAgain;
            sendSignInAgain.Bind(Button.CommandProperty, new Binding("SignIn.SendAgainCommand") { FallbackValue = null });

            var leaveQuestion = new StackPanel();
            footer.Children.Add(leaveQuestion);
            leaveQuestion.Spacing = 12;
            leaveQuestion.Bind(IsVisibleProperty, new Binding("IsAskingToLeave"));

            var leaveText = new TextBlock();
            leaveQuestion.Children.Add(leaveText);
            leaveText.Name = "ReceiveLeaveQuestion";
            scope.Register("ReceiveLeaveQuestion", leaveText);
            leaveText.Classes.Add("row-title");
            leaveText.TextWrapping = TextWrapping.Wrap;
            leaveText.Bind(Announcer.SaysProperty, new Binding("LeaveQuestion"));
            leaveText.Bind(TextBlock.TextProperty, new Binding("LeaveQuestion"));

            var leaveButtons = new StackPanel();
            leaveQuestion.Children.Add(leaveButtons);
            leaveButtons.Orientation = Orientation.Horizontal;
            leaveButtons.Spacing = 8;
            leaveButtons.HorizontalAlignment = HorizontalAlignment.Right;

            var keepReceived = new Button();
            leaveButtons.Children.Add(keepReceived);
            keepReceived.Name = "KeepReceived";
            scope.Register("KeepReceived", keepReceived);
            keepReceived.Classes.Add("ghost");
            keepReceived.Content = Strings.Cancel;
            keepReceived.Bind(Button.CommandProperty, new Binding("CancelLeaveCommand"));

            var leaveReceived = new Button();
            leaveButtons.Children.Add(leaveReceived);
            leaveReceived.Name = "LeaveReceived";
            scope.Register("LeaveReceived", leaveReceived);
            leaveReceived.Classes.Add("danger");
            leaveReceived.Bind(ContentControl.ContentProperty, new Binding("LeaveLabel"));
            leaveReceived.Bind(Button.CommandProperty, new Binding("ConfirmLeaveCommand"));

            var vaultActions = new Grid();
            footer.Children.Add(vaultActions);
            vaultActions.ColumnDefinitions = new ColumnDefinitions("Auto,*");
            vaultActions.ColumnSpacing = 8;
            vaultActions.Bind(IsVisibleProperty, new Binding("ShowsOpenedActions"));

            var closeReceived = new Button();
            vaultActions.Children.Add(closeReceived);
            closeReceived.Name = "CloseReceived";
            scope.Register("CloseReceived", closeReceived);
            closeReceived.Classes.Add("ghost");
            closeReceived.Classes.Add("lg");
            closeReceived.Content = Strings.Close;
            closeReceived.Bind(Button.CommandProperty, new Binding("CloseCommand"));

            var addToVault = new Button();
            vaultActions.Children.Add(addToVault);
            addToVault.Name = "AddReceivedToVault";
            scope.Register("AddReceivedToVault", addToVault);
            Grid.SetColumn(addToVault, 1);
            addToVault.Classes.Add("primary");
            addToVault.Classes.Add("lg");
            addToVault.HorizontalAlignment = HorizontalAlignment.Stretch;
            addToVault.HorizontalContentAlignment = HorizontalAlignment.Center;
            addToVault.Bind(IsVisibleProperty, new Binding("!IsAddingToItem"));
            addToVault.Content = Strings.AddToVault;
            addToVault.Bind(Button.CommandProperty, new Binding("AddToVaultCommand"));

            var addToItem = new Button();
            vaultActions.Children.Add(addToItem);
            addToItem.Name = "AddReceivedToItem";
            scope.Register("AddReceivedToItem", addToItem);
            Grid.SetColumn(addToItem, 1);
            addToItem.Classes.Add("primary");
            addToItem.Classes.Add("lg");
            addToItem.HorizontalAlignment = HorizontalAlignment.Stretch;
            addToItem.HorizontalContentAlignment = HorizontalAlignment.Center;
            addToItem.Bind(IsVisibleProperty, new Binding("IsAddingToItem"));
            addToItem.Content = Strings.AddToItem;
            addToItem.Bind(Button.CommandProperty, new Binding("AddToItemCommand"));

            // Body
            var scroller = new ScrollViewer();
            layout.Children.Add(scroller);
            scroller.Margin = new Thickness(-4, -4, -12, -4);
            scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            var body = new StackPanel();
            scroller.Content = body;
            body.Margin = new Thickness(4, 4, 12, 4);
            body.Spacing = 12;

            var header = new Grid();
            body.Children.Add(header);
            header.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");

            var linkIcon = new KpIcon();
            header.Children.Add(linkIcon);
            Grid.SetColumn(linkIcon, 0);
            linkIcon.Icon = "link";
            linkIcon.Size = 16;
            linkIcon.Margin = new Thickness(0, 0, 8, 0);
            linkIcon.Bind(KpIcon.ForegroundProperty, linkIcon.GetResourceObservable("KpTextMuted"));

            var title = new TextBlock();
            header.Children.Add(title);
            Grid.SetColumn(title, 1);
            title.Classes.Add("dialog-title");
            title.Text = Strings.SharedWithYou;
            title.VerticalAlignment = VerticalAlignment.Center;

            var closeX = new Button();
            header.Children.Add(closeX);
            Grid.SetColumn(closeX, 2);
            closeX.Name = "CloseReceiveX";
            scope.Register("CloseReceiveX", closeX);
            closeX.Classes.Add("icon");
            closeX.Classes.Add("ghost");
            closeX.Classes.Add("sm");
            ToolTip.SetTip(closeX, Strings.Close);
            AutomationProperties.SetName(closeX, Strings.Close);
            closeX.Bind(Button.CommandProperty, new Binding("CloseCommand"));
            var closeIcon = new KpIcon();
            closeX.Content = closeIcon;
            closeIcon.Icon = "x";
            closeIcon.Size = 16;

            // Before opening
            var preview = new StackPanel();
            body.Children.Add(preview);
            preview.Spacing = 12;
            preview.Bind(IsVisibleProperty, new Binding("!IsOpened"));

            var sender = new TextBlock();
            preview.Children.Add(sender);
            sender.Name = "ReceiveSender";
            scope.Register("ReceiveSender", sender);
            sender.Classes.Add("row-title");
            sender.TextWrapping = TextWrapping.Wrap;
            sender.Bind(TextBlock.TextProperty, new Binding("SenderText"));
            sender.Bind(IsVisibleProperty, new Binding("SenderText") { Converter = StringConverters.IsNotNullOrEmpty });

            var status = new TextBlock();
            preview.Children.Add(status);
            status.Name = "ReceiveStatus";
            scope.Register("ReceiveStatus", status);
            status.Classes.Add("size-13");
            status.BindClass("danger", new Binding("IsError"), null);
            status.TextWrapping = TextWrapping.Wrap;
            status.Bind(IsVisibleProperty, new Binding("Status") { Converter = StringConverters.IsNotNullOrEmpty });
            status.Bind(Announcer.SaysProperty, new Binding("Status"));
            status.Bind(TextBlock.TextProperty, new Binding("Status"));

            var opensNote = new Border();
            preview.Children.Add(opensNote);
            opensNote.Name = "ReceiveOpensNote";
            scope.Register("ReceiveOpensNote", opensNote);
            opensNote.Classes.Add("group");
            opensNote.Classes.Add("padded");
            opensNote.Bind(IsVisibleProperty, new Binding("IsReady"));

            var opensNotePanel = new StackPanel();
            opensNote.Child = opensNotePanel;
            opensNotePanel.Spacing = 4;

            var opensOnce = new TextBlock();
            opensNotePanel.Children.Add(opensOnce);
            opensOnce.Name = "ReceiveOpensOnce";
            scope.Register("ReceiveOpensOnce", opensOnce);
            opensOnce.Classes.Add("row-title");
            opensOnce.TextWrapping = TextWrapping.Wrap;
            opensOnce.Bind(Announcer.SaysProperty, new Binding("OpensWarning"));
            opensOnce.Bind(TextBlock.TextProperty, new Binding("OpensWarning"));

            var expires = new TextBlock();
            opensNotePanel.Children.Add(expires);
            expires.Name = "ReceiveExpires";
            scope.Register("ReceiveExpires", expires);
            expires.Classes.Add("caption");
            expires.TextWrapping = TextWrapping.Wrap;
            expires.Bind(TextBlock.TextProperty, new Binding("ExpiresText"));
            expires.Bind(IsVisibleProperty, new Binding("ExpiresText") { Converter = StringConverters.IsNotNullOrEmpty });

            var privacy = new TextBlock();
            opensNotePanel.Children.Add(privacy);
            privacy.Name = "ReceivePrivacy";
            scope.Register("ReceivePrivacy", privacy);
            privacy.Classes.Add("caption");
            privacy.TextWrapping = TextWrapping.Wrap;
            privacy.Bind(TextBlock.TextProperty, new Binding("PrivacyText"));
            privacy.Bind(IsVisibleProperty, new Binding("PrivacyText") { Converter = StringConverters.IsNotNullOrEmpty });

            var signInPanel = new Panel();
            preview.Children.Add(signInPanel);
            signInPanel.Bind(IsVisibleProperty, new Binding("NeedsSignIn"));
            var signIn = new AccountSignInView();
            signInPanel.Children.Add(signIn);
            signIn.Bind(DataContextProperty, new Binding("SignIn"));

            var linkPanel = new StackPanel();
            preview.Children.Add(linkPanel);
            linkPanel.Spacing = 6;
            linkPanel.Bind(IsVisibleProperty, new Binding("AsksLink"));

            var linkLabel = new TextBlock();
            linkPanel.Children.Add(linkLabel);
            linkLabel.Classes.Add("label");
            linkLabel.Text = Strings.ShareLinkToOpen;

            var link = new TextBox();
            linkPanel.Children.Add(link);
            link.Name = "ReceiveLink";
            scope.Register("ReceiveLink", link);
            link.Classes.Add("mono");
            AutomationProperties.SetName(link, Strings.ShareLinkToOpen);
            link.MaxLength = 512;
            link.Bind(TextBox.TextProperty, new Binding("LinkText"));

            var passphrasePanel = new StackPanel();
            preview.Children.Add(passphrasePanel);
            passphrasePanel.Spacing = 6;
            passphrasePanel.Bind(IsVisibleProperty, new Binding("NeedsPassphrase"));

            var passphraseLabel = new TextBlock();
            passphrasePanel.Children.Add(passphraseLabel);
            passphraseLabel.Classes.Add("label");
            passphraseLabel.Text = Strings.Passphrase;

            var passphrase = new MaskedInput();
            passphrasePanel.Children.Add(passphrase);
            passphrase.Name = "ReceivePassphrase";
            scope.Register("ReceivePassphrase", passphrase);
            passphrase.Classes.Add("size-14");
            passphrase.AllowsPaste = true;
            passphrase.Bind(MaskedInput.SinkProperty, new Binding("Passphrase"));
            passphrase.Bind(MaskedInput.MaskedLengthProperty, new Binding("Passphrase.MaskedLength"));
            AutomationProperties.SetName(passphrase, Strings.Passphrase);
            passphrase.Submitted += (_, _) => FormKeys.GetConfirm(dialog)?.Press();

            // After opening
            var received = new StackPanel();
            body.Children.Add(received);
            received.Spacing = 12;
            received.Bind(IsVisibleProperty, new Binding("IsOpened"));

            var receivedHeader = new StackPanel();
            received.Children.Add(receivedHeader);
            receivedHeader.Spacing = 2;

            var receivedTitle = new TextBlock();
            receivedHeader.Children.Add(receivedTitle);
            receivedTitle.Name = "ReceivedTitle";
            scope.Register("ReceivedTitle", receivedTitle);
            receivedTitle.Classes.Add("row-title");
            receivedTitle.TextTrimming = TextTrimming.CharacterEllipsis;
            receivedTitle.Bind(TextBlock.TextProperty, new Binding("SharedTitle"));

            var receivedSender = new TextBlock();
            receivedHeader.Children.Add(receivedSender);
            receivedSender.Name = "ReceivedSender";
            scope.Register("ReceivedSender", receivedSender);
            receivedSender.Classes.Add("caption");
            receivedSender.TextWrapping = TextWrapping.Wrap;
            receivedSender.Bind(TextBlock.TextProperty, new Binding("SenderText"));
            receivedSender.Bind(IsVisibleProperty, new Binding("SenderText") { Converter = StringConverters.IsNotNullOrEmpty });

            var viewsLeft = new TextBlock();
            receivedHeader.Children.Add(viewsLeft);
            viewsLeft.Name = "ReceivedViewsLeft";
            scope.Register("ReceivedViewsLeft", viewsLeft);
            viewsLeft.Classes.Add("caption");
            viewsLeft.TextWrapping = TextWrapping.Wrap;
            viewsLeft.Bind(Announcer.SaysProperty, new Binding("ViewsLeftText"));
            viewsLeft.Bind(TextBlock.TextProperty, new Binding("ViewsLeftText"));

            var fieldsBox = new Border();
            received.Children.Add(fieldsBox);
            fieldsBox.Classes.Add("group");

            var fields = new ItemsControl();
            fieldsBox.Child = fields;
            fields.Name = "ReceivedFields";
            scope.Register("ReceivedFields", fields);
            fields.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fields"));
            fields.ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel { Spacing = 12 });
            fields.ItemTemplate = new FuncDataTemplate<ReceivedFieldRow>((_, rowScope) => BuildReceivedRow(rowScope));

            var vaultPanel = new StackPanel();
            received.Children.Add(vaultPanel);
            vaultPanel.Spacing = 6;
            vaultPanel.Bind(IsVisibleProperty, new Binding("ChoosesPlace"));

            var vaultLabel = new TextBlock();
            vaultPanel.Children.Add(vaultLabel);
            vaultLabel.Classes.Add("label");
            vaultLabel.Text = Strings.Vault;

            var vault = new ComboBox();
            vaultPanel.Children.Add(vault);
            vault.Name = "ReceiveVault";
            scope.Register("ReceiveVault", vault);
            AutomationProperties.SetName(vault, Strings.Vault);
            vault.HorizontalAlignment = HorizontalAlignment.Stretch;
            vault.Bind(ItemsControl.ItemsSourceProperty, new Binding("Places"));
            vault.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SaveIn"));

            var titlePanel = new StackPanel();
            received.Children.Add(titlePanel);
            titlePanel.Spacing = 6;
            titlePanel.Bind(IsVisibleProperty, new Binding("!IsAddingToItem"));

            var titleLabel = new TextBlock();
            titlePanel.Children.Add(titleLabel);
            titleLabel.Classes.Add("label");
            titleLabel.Text = Strings.Title;

            var itemTitle = new TextBox();
            titlePanel.Children.Add(itemTitle);
            itemTitle.Name = "ReceivedItemTitle";
            scope.Register("ReceivedItemTitle", itemTitle);
            AutomationProperties.SetName(itemTitle, Strings.Title);
            itemTitle.Bind(TextBox.TextProperty, new Binding("Title"));

            var beginAddToItem = new Button();
            titlePanel.Children.Add(beginAddToItem);
            beginAddToItem.Name = "BeginAddToItem";
            scope.Register("BeginAddToItem", beginAddToItem);
            beginAddToItem.Classes.Add("ghost");
            beginAddToItem.Classes.Add("sm");
            beginAddToItem.HorizontalAlignment = HorizontalAlignment.Left;
            beginAddToItem.Content = Strings.AddToAnItemsField;
            beginAddToItem.Bind(Button.CommandProperty, new Binding("BeginAddToItemCommand"));

            var itemPanel = new StackPanel();
            received.Children.Add(itemPanel);
            itemPanel.Spacing = 6;
            itemPanel.Bind(IsVisibleProperty, new Binding("IsAddingToItem"));

            var fieldLabel = new TextBlock();
            itemPanel.Children.Add(fieldLabel);
            fieldLabel.Classes.Add("label");
            fieldLabel.Text = Strings.FieldToAdd;

            var field = new ComboBox();
            itemPanel.Children.Add(field);
            field.Name = "ReceiveField";
            scope.Register("ReceiveField", field);
            AutomationProperties.SetName(field, Strings.FieldToAdd);
            field.HorizontalAlignment = HorizontalAlignment.Stretch;
            field.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fields"));
            field.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("TargetField"));
            field.ItemTemplate = new FuncDataTemplate<ReceivedFieldRow>((row, _) => {
                var text = new TextBlock();
                text.TextWrapping = TextWrapping.Wrap;
                text.Bind(TextBlock.TextProperty, new Binding("Label"));
                return text;
            });

            var itemLabel = new TextBlock();
            itemPanel.Children.Add(itemLabel);
            itemLabel.Classes.Add("label");
            itemLabel.Text = Strings.Item;

            var item = new AutoCompleteBox();
            itemPanel.Children.Add(item);
            item.Name = "ReceiveItem";
            scope.Register("ReceiveItem", item);
            AutomationProperties.SetName(item, Strings.Item);
            item.FilterMode = AutoCompleteFilterMode.ContainsOrdinal;
            item.Bind(AutoCompleteBox.ItemsSourceProperty, new Binding("Items"));
            item.Bind(AutoCompleteBox.SelectedItemProperty, new Binding("TargetItem"));

            var replaces = new TextBlock();
            itemPanel.Children.Add(replaces);
            replaces.Name = "ReceiveReplaces";
            scope.Register("ReceiveReplaces", replaces);
            replaces.Classes.Add("caption");
            replaces.TextWrapping = TextWrapping.Wrap;
            replaces.Bind(TextBlock.TextProperty, new Binding("ReplaceNote"));
            replaces.Bind(IsVisibleProperty, new Binding("ReplaceNote") { Converter = StringConverters.IsNotNullOrEmpty });

            var cancelChooseItem = new Button();
            itemPanel.Children.Add(cancelChooseItem);
            cancelChooseItem.Classes.Add("ghost");
            cancelChooseItem.Classes.Add("sm");
            cancelChooseItem.HorizontalAlignment = HorizontalAlignment.Left;
            cancelChooseItem.Content = Strings.Cancel;
            cancelChooseItem.Bind(Button.CommandProperty, new Binding("CancelAddToItemCommand"));

            NameScope.SetNameScope(this, scope);
            scope.Complete();
        }
    }
}
