/*
 * Defines the fixed list of settings leaves that the section picker offers, each pairing a lazily
 * resolved display name with the screen it opens and an automation handle. Five leaves open
 * DestinationKind.Settings, so Screen alone cannot tell them apart. Because this is a class with
 * no equality override, the static instances compare by reference, and that identity, or
 * AutomationId, is what separates General from Account. All fixes the order the picker shows.
 */
using System;
using System.Collections.Generic;

using Qualelia.App.Navigation;
using Qualelia.App.Resources;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One leaf the settings tree opens, as the picker that moves between leaves carries it.
///
/// <para>More than a screen, because several leaves open the same screen, and the picker must not lose which
/// one was chosen by streaming leaves through <c>Screen</c> alone. Owned by the App, so adding a section is a
/// change here and nowhere under the shell.</para>
/// </summary>
internal sealed class SettingsSectionChoice
{
    /// <summary>
    /// Kept as a delegate, so each call to ToString reads the resource again instead of a string
    /// captured when the class was first loaded.
    /// </summary>
    private readonly Func<string> name;

    /// <summary>
    /// Stores its arguments as given, with no checks, and every instance in this file supplies all
    /// three.
    /// </summary>
    public SettingsSectionChoice(
        Func<string> name,
        DestinationKind screen,
        string automationId)
    {
        this.name = name;

        Screen = screen;
        AutomationId = automationId;
    }

    /// <summary>The leaf it opens.</summary>
    internal DestinationKind Screen { get; }

    /// <summary>
    /// A stable handle for automation, not derived from the displayed name, because that is a resource.
    /// </summary>
    internal string AutomationId { get; }

    /// <summary>Resolved when the picker renders it, never at start-up.</summary>
    public override string ToString() => name();

    /// <summary>
    /// Each static is created once and reused, so comparisons by reference between picker items
    /// hold across the whole app.
    /// </summary>
    public static SettingsSectionChoice General { get; } = new(
        () => Strings.General, DestinationKind.Settings, "SectionGeneral");

    public static SettingsSectionChoice ThisVault { get; } = new(
        () => Strings.ThisVault, DestinationKind.Settings, "SectionThisVault");

    public static SettingsSectionChoice Browser { get; } = new(
        () => Strings.Browser, DestinationKind.Settings, "SectionBrowser");

    public static SettingsSectionChoice Agents { get; } = new(
        () => Strings.Agents, DestinationKind.Settings, "SectionAgents");

    public static SettingsSectionChoice Account { get; } = new(
        () => Strings.Account, DestinationKind.Settings, "SectionAccount");

    public static SettingsSectionChoice ShareLinks { get; } = new(
        () => Strings.ShareLinks, DestinationKind.Sharing, "SectionShareLinks");

    public static SettingsSectionChoice ScopedTokens { get; } = new(
        () => Strings.ScopedTokens, DestinationKind.Tokens, "SectionScopedTokens");

    public static SettingsSectionChoice Diagnostics { get; } = new(
        () => Strings.Diagnostics, DestinationKind.Diagnostics, "SectionDiagnostics");

    /// <summary>The leaves in the picker, in the order they are shown.</summary>
    public static IReadOnlyList<SettingsSectionChoice> All { get; } =
    [
        General, ThisVault, Browser, Agents, Account, ShareLinks, ScopedTokens, Diagnostics
    ];
}
