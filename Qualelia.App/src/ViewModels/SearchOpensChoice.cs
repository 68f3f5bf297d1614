/*
 * Pairs a SearchOpens value with its Label, which the picker displays instead of the enum value's
 * name.
 */
using Qualelia.Core.Settings;

namespace Qualelia.App.ViewModels;

/// <summary>One way for the search box to open: which, and the sentence the choice shows.</summary>
internal sealed record SearchOpensChoice(SearchOpens Opens, string Label)
{
    public override string ToString() => Label;
}
