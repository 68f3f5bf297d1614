/*
 * Pairs a keyfile choice with its label, which ToString returns when shown.
 */
namespace Qualelia.App.ViewModels;

/// <summary>One choice offered when a vault's keyfile access changes, shown by its label.</summary>
internal sealed record AccessChangeChoice(KeyfileChoice Choice, string Label)
{
    public override string ToString() => Label;
}
