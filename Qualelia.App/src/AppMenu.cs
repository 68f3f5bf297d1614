/*
 * Turns one list of menu entries (commands, submenus, and anything else as a separator) into
 * either a native menu or an Avalonia MenuFlyout. Both kinds keep the items they build, so each
 * command item registers a refresh. Native menus run theirs from NeedsUpdate; flyouts collect
 * theirs in one shared list of actions that Opening runs. Submenus read their entries again when
 * they open and rebuild only when the list differs. While a flyout is open it notes the last
 * control that ShowInView.Shown reports, and it gives that control the keyboard on Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Controls;

namespace Qualelia.App;

/// <summary>
/// Makes one list of menu entries into the menu each desktop needs: a native
/// <see cref="NativeMenu" /> on macOS, a <see cref="MenuFlyout" /> on Windows and
/// KDE. The list is the thing to get right; the shape is a concern of the desktop.
/// </summary>
internal static class AppMenu
{
    /// <summary>Fills a native menu on macOS.</summary>
    /// <param name="menu">The menu to put the items in.</param>
    /// <param name="entries">What the menu shows.</param>
    /// <remarks>
    /// The list is the same each time the menu opens, but some of it changes with
    /// the value and with the window in front; the menu is rebuilt then, so that
    /// what it offers and what it shows are what that moment holds.
    /// </remarks>
    internal static void Fill(NativeMenu menu, IReadOnlyList<AppMenuEntry> entries)
    {
        // Both checks run before anything is added, so a null argument leaves the menu untouched.
        ArgumentNullException.ThrowIfNull(menu);
        ArgumentNullException.ThrowIfNull(entries);

        // Items keep the list's order; any entry that is neither an AppCommand nor an AppSubmenu
        // becomes a separator.
        foreach (var native in NativeItems(entries))
        {
            menu.Add(native);
        }

        // Refresh reaches only this menu's direct items; each native submenu refreshes its own
        // items through the NeedsUpdate handler that NativeSubmenu attaches.
        menu.NeedsUpdate += (_, _) => Refresh(menu);
        // Every opening of this menu first calls RevealedValue.HideShown.
        menu.Opening += (_, _) => RevealedValue.HideShown();
    }

    /// <summary>Builds a native menu for one list of entries.</summary>
    internal static NativeMenu Native(IReadOnlyList<AppMenuEntry> entries)
    {
        var menu = new NativeMenu();
        Fill(menu, entries);
        return menu;
    }

    /// <summary>Builds macOS's menu bar: one native menu for each, with our own.</summary>
    /// <param name="commands">What the application can do.</param>
    /// <remarks>
    /// The first is named for the application; the OS gives it the services and the
    /// quit it wants there.
    /// </remarks>
    internal static NativeMenu Bar(AppCommands commands)
    {
        ArgumentNullException.ThrowIfNull(commands);

        var bar = new NativeMenu();
        // One top-level item for each entry of commands.Menus, in that order, each holding its
        // header and a native menu built from its entries.
        foreach (var menu in commands.Menus)
        {
            bar.Add(new NativeMenuItem(menu.Header) { Menu = Native(menu.Entries) });
        }

        return bar;
    }

    /// <summary>Builds the window's menu, Windows and every Linux window's.</summary>
    /// <param name="commands">What the application can do.</param>
    internal static MenuFlyout Flyout(AppCommands commands)
    {
        ArgumentNullException.ThrowIfNull(commands);

        // made collects one refresh action per command item across every group; nested submenus
        // add one action that runs their own list, so a single Opening handler refreshes the whole
        // flyout.
        var made = new List<Action>();
        var flyout = new MenuFlyout();
        // The first group is always headed "qualelia" and holds commands.AppMenu; the groups from
        // commands.Menus follow it.
        flyout.Items.Add(Group("qualelia", commands.AppMenu, made));
        foreach (var menu in commands.Menus)
        {
            flyout.Items.Add(Group(menu.Header, menu.Entries, made));
        }

        flyout.Opening += (_, _) =>
        {
            RevealedValue.HideShown();
            made.ForEach(refresh => refresh()); // it can only change between openings
        };

        // When it closes, the keyboard goes back to the window it opened from.
        // WinUI does this itself; Avalonia's Windows popup leaves the keyboard in
        // the menu after it has closed, and nothing else on the screen listens.
        GiveTheKeyboardToWhatItOpens(flyout);
        return flyout;
    }

    /// <summary>Builds the right-click menu for one row.</summary>
    /// <param name="entries">What the menu shows.</param>
    internal static MenuFlyout Context(IReadOnlyList<AppMenuEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);

        var made = new List<Action>();
        var flyout = new MenuFlyout();
        foreach (var entry in entries)
        {
            // Built inline rather than through AddItems because the parent here is the flyout
            // itself, not a MenuItem; the switch is the same.
            flyout.Items.Add(entry switch
            {
                AppCommand command => Item(command, made),
                AppSubmenu submenu => Submenu(submenu, made),
                _ => new Separator(),
            });
        }

        // It is built afresh on each right-click's value, so what one offers is that
        // value's alone.
        flyout.Opening += (_, _) => made.ForEach(refresh => refresh());

        // When it closes, the keyboard goes back to the window it opened from.
        // WinUI does this itself; Avalonia's Windows popup leaves the keyboard in
        // the menu after it has closed, and nothing else on the screen listens.
        GiveTheKeyboardToWhatItOpens(flyout);
        return flyout;
    }

    /// <summary>Gives the keyboard back when the flyout closes.</summary>
    /// <param name="flyout">The flyout the keyboard was in.</param>
    /// <remarks>
    /// Every menu of ours commits its command on the key-down its activation key
    /// makes, so when the keyboard is still in the flyout after it has closed the
    /// next <c>Enter</c> does the same thing. WinUI gives the keyboard back itself;
    /// on Windows and Linux Avalonia does not, and there is nothing else to give
    /// it to: the view behind never asks for it afterwards, so its keys do nothing.
    /// </remarks>
    internal static void GiveTheKeyboardToWhatItOpens(MenuFlyout flyout)
    {
        // Holds the last control ShowInView.Shown reported during the current opening; if it is
        // still null at Closed, the keyboard is not moved.
        Control? opened = null;

        // While the flyout is the keyboard's, note the one view under it, if there
        // is one. It is read when the flyout closes; by then something else behind
        // it may already have asked for the keyboard, and theirs is to win.
        flyout.Opening += (_, _) =>
        {
            // Cleared on every opening, so a control noted while the flyout was open earlier is
            // never given the keyboard after a later close.
            opened = null;
            // Note is attached only between Opening and Closed, so controls shown while the flyout
            // is shut are not recorded.
            ShowInView.Shown += Note;
        };
        flyout.Closed += (_, _) =>
        {
            ShowInView.Shown -= Note;
            // Only a control reported while the flyout was open receives the keyboard.
            if (opened is { } form)
            {
                ShowInView.TakeTheKeyboard(form);
            }
        };
        return;

        // A named local function, so the -= in Closed removes the same handler that the += in
        // Opening added.
        void Note(Control form) => opened = form;
    }

    /// <summary>The native menu items for a list of entries.</summary>
    private static IEnumerable<NativeMenuItemBase> NativeItems(IReadOnlyList<AppMenuEntry> entries) =>
        entries.Select(entry => (NativeMenuItemBase)(entry switch
        {
            AppCommand command => NativeItem(command),
            AppSubmenu submenu => NativeSubmenu(submenu),
            _ => new NativeMenuItemSeparator(),
        }));

    /// <summary>One command on a native menu.</summary>
    private static NativeMenuItem NativeItem(AppCommand command)
    {
        // CommandParameter carries the AppCommand itself so that Refresh can find it again on the
        // item and call Reword on it.
        var item = new NativeMenuItem(command.HeaderNow)
        {
            Command = new RelayCommand(command.Run, command.CanRun),
            CommandParameter = command,
            Gesture = command.Shown,
            IsVisible = command.IsShown,
        };
        // Whenever the command raises Reworded, the header and visibility are read from it again.
        command.Reworded += () =>
        {
            item.Header = command.HeaderNow;
            item.IsVisible = command.IsShown;
        };
        return item;
    }

    /// <summary>
    /// A native submenu, kept in step with its list each time it opens.
    /// </summary>
    /// <remarks>
    /// A native submenu is built when it is put in its menu, which is once, so the
    /// items it holds are not known by the items themselves: they are refreshed
    /// from its list each time the menu opens.
    /// </remarks>
    private static NativeMenuItem NativeSubmenu(AppSubmenu submenu)
    {
        var menu = new NativeMenu();
        // Starts empty, so the first Build fills the menu unless the list is empty too, in which
        // case both sequences are empty and nothing needs adding.
        IReadOnlyList<string> shown = Array.Empty<string>();
        void Build()
        {
            var entries = submenu.Entries();
            // Lists are compared by header, in order and ordinally. If [Copy, -, Paste] comes back
            // as [Copy, -, Paste], the existing items stay and are only refreshed; any change of
            // header, order or length clears the menu and rebuilds it.
            var names = entries.Select(Header).ToList();
            if (!names.SequenceEqual(shown, StringComparer.Ordinal))
            {
                menu.Items.Clear();
                foreach (var native in NativeItems(entries))
                {
                    menu.Add(native);
                }

                shown = names;
            }

            // Runs whether or not the items were rebuilt, so kept items still get the current
            // enablement and wording.
            Refresh(menu);
        }

        // Built once here so the submenu already has items before its first NeedsUpdate.
        Build();
        menu.NeedsUpdate += (_, _) => Build();
        return new NativeMenuItem(submenu.Header) { Menu = menu };
    }

    /// <summary>Reads whether a native menu's commands may run right now.</summary>
    private static void Refresh(NativeMenu menu)
    {
        // OfType skips separators; a submenu item has no RelayCommand or AppCommand on it, so both
        // null-conditional calls pass it by.
        foreach (var item in menu.Items.OfType<NativeMenuItem>())
        {
            (item.Command as RelayCommand)?.NotifyCanExecuteChanged();
            (item.CommandParameter as AppCommand)?.Reword();
        }
    }

    /// <summary>A submenu of the window's menu.</summary>
    private static MenuItem Group(string header, IReadOnlyList<AppMenuEntry> entries,
        List<Action> made)
    {
        var group = new MenuItem { Header = header };
        AddItems(group, entries, made);
        return group;
    }

    /// <summary>
    /// Puts a list in a submenu or a context menu, refreshed as it is built and each
    /// time it is opened.
    /// </summary>
    private static void AddItems(MenuItem parent, IReadOnlyList<AppMenuEntry> entries, List<Action> made)
    {
        // Each command adds its refresh to made; each submenu adds one action that runs its own
        // list.
        foreach (var entry in entries)
        {
            parent.Items.Add(entry switch
            {
                AppCommand command => Item(command, made),
                AppSubmenu submenu => Submenu(submenu, made),
                _ => new Separator(),
            });
        }
    }

    /// <summary>
    /// One command, as the flyout shows it.
    /// </summary>
    /// <remarks>
    /// A <see cref="MenuItem" />'s <c>IsEnabled</c> is the first thing its click
    /// handler sets and the last to come back, so the fact that a command cannot
    /// run right now has to be *told* to the item by its owner. The <c>Header</c>,
    /// which can change between openings as well, is refreshed the same way; Avalonia
    /// keeps a flyout's items between openings, so <c>Opening</c> is what reacts.
    /// </remarks>
    private static MenuItem Item(AppCommand command, List<Action> made)
    {
        // Kept in relay so that the refresh can call NotifyCanExecuteChanged, which makes the item
        // ask CanRun again.
        var relay = new RelayCommand(command.Run, command.CanRun);
        var item = new MenuItem
        {
            Header = command.HeaderNow,
            Command = relay,
            InputGesture = command.Shown,
            IsVisible = command.IsShown,
        };
        void Reword()
        {
            item.Header = command.HeaderNow;
            item.IsVisible = command.IsShown;
        }

        command.Reworded += Reword;
        // Runs on each Opening of the flyout, or when the enclosing submenu's combined action
        // runs; it asks CanRun again and rereads the header and visibility.
        made.Add(() =>
        {
            relay.NotifyCanExecuteChanged();
            Reword();
        });
        return item;
    }

    /// <summary>
    /// A submenu refilled with what it holds each time it is opened.
    /// </summary>
    /// <remarks>
    /// Avalonia keeps everything that was built, so a submenu filled once would hold
    /// that one answer forever, and "Set up…", which is there only while the current
    /// window holds something it can check, would be shown past the window it stopped
    /// holding one in. The list is read when the submenu opens and kept as it was when
    /// it is the same list, which is the normal case.
    /// </remarks>
    private static MenuItem Submenu(AppSubmenu submenu, List<Action> made)
    {
        var item = new MenuItem { Header = submenu.Header };
        // own holds the refreshes for this submenu's items only. made receives one action that
        // runs whatever own holds when it is called, so items added by a later rebuild are still
        // reached from the flyout's Opening.
        var own = new List<Action>();
        var shown = submenu.Entries();
        AddItems(item, shown, own);
        made.Add(() => own.ForEach(refresh => refresh()));

        item.SubmenuOpened += (_, _) =>
        {
            var entries = submenu.Entries();
            // Compared by reference, not by content: the same list object keeps the items, and any
            // other list rebuilds them, even one with equal entries.
            if (!ReferenceEquals(entries, shown))
            {
                shown = entries;
                // own is cleared along with the items, so refreshes for discarded items never run.
                own.Clear();
                item.Items.Clear();
                AddItems(item, entries, own);
            }

            // Runs on every opening, so kept items and rebuilt ones alike reread enablement,
            // header and visibility.
            own.ForEach(refresh => refresh());
        };
        return item;
    }

    /// <summary>What an entry is asked as, for noticing that a list has changed.</summary>
    private static string Header(AppMenuEntry entry) => entry switch
    {
        AppCommand command => command.Header,
        AppSubmenu submenu => submenu.Header,
        _ => "-",
    };
}
