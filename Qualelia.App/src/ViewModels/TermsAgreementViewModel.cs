/*
 * Wraps the terms for display and records agreement, calling the supplied callback when the user
 * agrees.
 */
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;
using Qualelia.Core.Terms;

namespace Qualelia.App.ViewModels;

/// <summary>The terms of use the user agrees to.</summary>
internal sealed class TermsAgreementViewModel
{
    internal TermsAgreementViewModel(TermsOfUse terms, string agreement, Action agree)
    {
        // All three arguments are required; a null throws before any state is set.
        ArgumentNullException.ThrowIfNull(terms);
        ArgumentNullException.ThrowIfNull(agreement);
        ArgumentNullException.ThrowIfNull(agree);
        Terms = terms;
        Agreement = agreement;
        Opening = Strings.TermsOfUse + ". " + agreement;
        AgreeCommand = new RelayCommand(() =>
        {
            // Agreed is set before the callback runs, so code inside agree() already sees it as
            // true.
            Agreed = true;
            agree();
        });
    }

    internal TermsOfUse Terms { get; }
    internal string Agreement { get; }
    internal string Opening { get; }
    internal bool Agreed { get; private set; }
    internal RelayCommand AgreeCommand { get; }
}
