/*
 * Decides whether this device has agreed to the terms of use. If it has not, it asks through a
 * callback the caller sets, and agreement is recorded in the desktop preferences.
 */
using Qualelia.App.ViewModels;

namespace Qualelia.App.Terms;

/// <summary>
/// Whether this device has agreed to the terms of use, and asking for that agreement when it has not.
/// </summary>
internal sealed class TermsGate
{
    readonly DesktopPreferences _preferences;

    internal TermsGate(DesktopPreferences preferences, Qualelia.Core.Terms.TermsOfUse? terms = null)
    {
        ArgumentNullException.ThrowIfNull(preferences);
        _preferences = preferences;
        // Without explicit terms, the carried terms are the ones asked about.
        Terms = terms ?? Qualelia.Core.Terms.TermsOfUse.Carried;
    }

    /// <summary>The terms being asked about.</summary>
    internal Qualelia.Core.Terms.TermsOfUse Terms { get; }

    /// <summary>
    /// Asks as a dialog over the window shown, waiting for the answer. <c>null</c> where there is no
    /// window to ask in.
    /// </summary>
    internal Func<TermsAgreementViewModel, Task>? Ask { get; set; }

    /// <summary>
    /// Whether these terms have been agreed to on this device already.
    /// </summary>
    internal bool HasAgreed
        => Terms.AreAgreedIn(_preferences.Current) || Terms.AreAgreedIn(_preferences.ReadAgreement());

    /// <summary>
    /// Whether the terms are agreed to, asking first if they are not.
    /// <c>true</c> only on agreement; declining, or having no window to ask in, is <c>false</c>.
    /// </summary>
    internal async Task<bool> AgreedFirstAsync(string? agreement)
    {
        // Agreement found in either the current preferences or the stored agreement skips the
        // dialog entirely.
        if (HasAgreed)
            return true;
        // Ask is read once, so the null check and the call use the same delegate.
        var ask = Ask;
        if (ask is null)
            return false;

        // The view model records agreement in the preferences through this callback. The answer
        // comes from its Agreed flag once the dialog finishes.
        var asking = new TermsAgreementViewModel(Terms, agreement, () => _preferences.Record(Terms.AgreedIn));
        // ConfigureAwait(true) resumes on the captured context before Agreed is read.
        await ask(asking).ConfigureAwait(true);
        return asking.Agreed;
    }
}
