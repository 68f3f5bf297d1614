/*
 * Presents one browser's host registration status as a row of the Browser filling card. Everything
 * is derived on read from the HostStatus given at construction. The only mutable state is
 * IsConfirmingReplace, whose setter also notifies OffersSwitch and SwitchedOn, so the switch hides
 * and stays on while a replacement is being confirmed. A row needs attention when the browser is
 * installed and the registration moved or was replaced, or when the extension is found but not
 * answered.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Qualelia.App.Resources;
using Qualelia.Core.Browser;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One browser on this machine, for the "Browser filling" card: whether qualelia answers its extension, and how to
/// turn that on or off.
/// </summary>
/// <remarks>
/// <para><c>IsConfirmingReplace</c> sits on the row rather than on the view model, as
/// <see cref="PairingItem"/> carries <c>IsConfirmingRemove</c>: the confirmation is scoped to the row being acted on.</para>
/// </remarks>
internal sealed class BrowserHostRow(HostStatus status) : ObservableObject
{
    /// <summary>The browser this row is for.</summary>
    internal HostBrowser Browser => status.Browser;

    /// <summary>
    /// Only a real change notifies, so setting the same value twice raises nothing.
    /// </summary>
    internal bool IsConfirmingReplace { get; set { if (SetProperty(ref field, value)) { OnPropertyChanged(nameof(OffersSwitch)); OnPropertyChanged(nameof(SwitchedOn)); } } }
    /// <summary>
    /// BrowserNotFound means the browser itself is absent. ExtensionState.NotFound still counts as
    /// installed.
    /// </summary>
    internal bool IsInstalled => status.Extension != ExtensionState.BrowserNotFound;

    /// <summary>
    /// Whether this qualelia is the one registered to answer this browser's extension.
    /// </summary>
    internal bool IsOn => status.State == HostState.Qualelia;

    /// <summary>
    /// The other browsers the status reports as sharing this row's registration.
    /// </summary>
    internal IReadOnlyList<HostBrowser> SharesWith => status.SharesWith;

    /// <summary>
    /// Whether the registration in this browser names a program that is not this one, so "Turn on" is a replacement.
    /// </summary>
    internal bool ReplacesAnother => status.State == HostState.Other;
    /// <summary>
    /// Uses the enum member's name as the displayed text.
    /// </summary>
    internal string Name => status.Browser.ToString();
    /// <summary>
    /// Follows the current state only, so a pending replacement still reads as Turn on.
    /// </summary>
    internal string ActionName => IsOn ? $"Turn off for {Name}" : $"Turn on for {Name}";
    /// <summary>
    /// The first match wins: a missing browser masks any registration state, and QualeliaMissing is checked
    /// before Other. For example, Extension Installed with State Other shows the other-program
    /// notice, not ExtensionInstalled.
    /// </summary>
    internal string Status => status switch
    {
        { Extension: ExtensionState.BrowserNotFound } => Strings.NotInstalled,

        { State: HostState.QualeliaMissing } => Strings.QualeliaMovedTurnOnAgain,

        // Another program's registration, named: it is not this window's to undo quietly.
        { State: HostState.Other } => Strings.AnotherProgramAnswersItsExtension,

        { Extension: ExtensionState.Installed } => Strings.ExtensionInstalled,
        _ => Strings.ExtensionNotInstalled
    };

    /// <summary>Where to get the extension, shown only when the browser is there and the extension is not.</summary>
    internal string Hint => IsInstalled && status.Extension == ExtensionState.NotFound
        ? $"Get it from {Store}."
        : string.Empty;

    internal bool HasHint => Hint.Length > 0;

    /// <summary>The program behind the other registration, named so the person can be told whose registration is being let go.</summary>
    internal string Program => status.Program;

    internal string ReplaceName => $"Replace the other program for {Name}";

    /// <summary>What turning on will do here, in words, for the confirmation.</summary>
    internal string ReplacePrompt
    {
        get
        {
            // Name the program the registration gave as well as the browser.
            return $"Turning on replaces {status.Program} for {Name}, and qualelia can't put it back.";
        }
    }

    /// <summary>Offered until the toggle is mid-confirmation: a switch flips once per gesture.</summary>
    internal bool OffersSwitch => IsInstalled && !IsConfirmingReplace;

    /// <summary>On while confirming, so the switch can pull back: a confirmation the switch has not moved under is not a confirmation about this switch.</summary>
    internal bool SwitchedOn => IsOn || IsConfirmingReplace;

    /// <summary>Whether the row needs a warning: the registration moved or was replaced, or the extension is there but not answered.</summary>
    internal bool NeedsAttention => IsInstalled
        && (status.State is HostState.QualeliaMissing or HostState.Other
            || status.Extension == ExtensionState.Installed && !IsOn);

    /// <summary>
    /// Edge maps to its own add-ons store, Firefox and LibreWolf share Firefox's, and every other
    /// browser falls back to the Chrome Web Store.
    /// </summary>
    private string Store => status.Browser switch
    {
        HostBrowser.Edge => BrowserIdentity.EdgeAddOns.Store,
        HostBrowser.Firefox or HostBrowser.LibreWolf => BrowserIdentity.FirefoxAddOns.Store,
        _ => BrowserIdentity.ChromeWebStore.Store
    };
}
