/*
 * Keeps keyboard focus on a run-choice chip when the view model's choice list rebuilds. Focus
 * events bubbling through the view record which chip has focus and how it got there. The record is
 * cleared when focus goes elsewhere in the window. A PropertyChanged for a watched list queues one
 * Restore at background priority, so it runs after the new buttons exist. Restore then focuses the
 * same chip, or another chip for the same setting, unless focus has already settled somewhere
 * usable.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Qualelia.App.ViewModels;

namespace Qualelia.App.Views;

/// <summary>
/// The Agents pane body: the settings disclosure and the remembered-answers group.
/// </summary>
internal sealed partial class AgentSettingsView : UserControl
{
    /// <summary>
    /// Names of properties whose change means the chip buttons are being rebuilt. They are compared
    /// ordinally against PropertyChangedEventArgs.PropertyName.
    /// </summary>
    private static readonly HashSet<string> _chipLists = new(StringComparer.Ordinal)
    {
        nameof(AgentSettingsViewModel.RunChoices),
    };

    private AgentSettingsViewModel? _watched;
    private ChipKey? _focused;
    private NavigationMethod _focusedBy;
    private bool _restoring;

    public AgentSettingsView()
    {
        AvaloniaXamlLoader.Load(this);
        // handledEventsToo means focus is still tracked when a chip or one of its children marks
        // the event handled.
        AddHandler(GotFocusEvent, OnChipFocused, RoutingStrategies.Bubble, handledEventsToo: true);
        AddHandler(LostFocusEvent, OnFocusLeft, RoutingStrategies.Bubble, handledEventsToo: true);
        // Swapping view models unsubscribes the old one and drops the remembered chip, because its
        // key belongs to the old list.
        DataContextChanged += (_, _) =>
        {
            if (_watched is not null)
            {
                _watched.PropertyChanged -= OnModelChanged;
            }

            _watched = DataContext as AgentSettingsViewModel;
            _focused = null;
            if (_watched is not null)
            {
                _watched.PropertyChanged += OnModelChanged;
            }
        };
    }

    /// <summary>Remembers the chip under the pointer and key focus, so rebuilding the choice
    /// list can put focus back on the chip the user is still operating.</summary>
    private void OnChipFocused(object? sender, FocusChangedEventArgs e)
    {
        // Focus landing on anything other than a chip button clears the record, so only the chip
        // focused most recently is restored.
        _focused = (e.Source as Button)?.DataContext is SettingChoice choice ? ChipKey.Of(choice) : null;
        _focusedBy = e.NavigationMethod;
    }

    /// <summary>Forgets the remembered chip once focus leaves the view for someone else, so a
    /// later change cannot drag focus back into a pane the user has moved on from. Focus
    /// within the view — or nothing at all, once the view has detached — is not a departure.</summary>
    private void OnFocusLeft(object? sender, FocusChangedEventArgs e)
    {
        // The record survives when focus moves to a descendant or ancestor of this view, and when
        // the new element has no TopLevel.
        if (e.NewFocusedElement is Visual visual
            && TopLevel.GetTopLevel(visual) is not null
            && !this.IsVisualAncestorOf(visual) && !visual.IsVisualAncestorOf(this))
        {
            _focused = null;
        }
    }

    private void OnModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_focused is null || _restoring || e.PropertyName is not { } name || !_chipLists.Contains(name))
        {
            return;
        }

        // Set before posting, so further list changes arrive while Restore is pending and queue
        // nothing more.
        _restoring = true;
        Dispatcher.UIThread.Post(Restore, DispatcherPriority.Background);
    }

    private void Restore()
    {
        // Cleared first, so a change raised after this point can queue another restore.
        _restoring = false;
        if (_focused is not { } key || TopLevel.GetTopLevel(this)?.FocusManager is not { } focus)
        {
            return;
        }

        // Focus that moved on its own since the chip was remembered keeps its owner.
        if (focus.GetFocusedElement() is Visual current && current.IsEffectivelyVisible
            && TopLevel.GetTopLevel(current) is not null && !current.IsVisualAncestorOf(this)
            && (current as InputElement)?.IsEffectivelyEnabled != false)
        {
            return;
        }

        // Candidates are the visible, enabled buttons in the rebuilt visual tree whose DataContext
        // is a SettingChoice.
        var chips = this.GetVisualDescendants().OfType<Button>()
            .Where(button => button is not null && button.DataContext is SettingChoice
                && button.IsEffectivelyVisible && button.IsEffectivelyEnabled)
            .ToList();

        // Prefer the chip itself; within a segment the other chip stands in once the value changes.
        var target = chips.FirstOrDefault(button => ChipKey.Of((SettingChoice)button.DataContext!) == key)
            ?? chips.FirstOrDefault(button => ChipKey.Of((SettingChoice)button.DataContext!).SameGroup(key));
        // Passing the recorded NavigationMethod focuses the chip as if it were reached the same
        // way as before. If no candidate matches, focus is left alone.
        target?.Focus(_focusedBy);
    }

    /// <summary>
    /// Identifies a chip by setting and word through record-struct value equality, so a rebuilt
    /// SettingChoice with the same pair matches. For example, (A, x) and (A, y) are different chips
    /// but share a group.
    /// </summary>
    private readonly record struct ChipKey(string Setting, string Word)
    {
        internal static ChipKey Of(SettingChoice choice) => new(choice.Setting, choice.Word);

        internal bool SameGroup(ChipKey other) => string.Equals(Setting, other.Setting, StringComparison.Ordinal);
    }
}
