/*
 * Holds one env-mapping candidate; ToString returns Display, so a list that renders items by their
 * string shows Display.
 */
using Qualelia.Core;

namespace Qualelia.App.ViewModels;

// The entries the env mapping can reference: one per entry, with the text the dialog's list shows.
internal sealed record EnvEntryCandidate(EntryName Entry, string Display)
{
    // Where the entry sits in the database, so two entries that share a title read as two entries.
    internal string DisplayPath => Qualelia.Core.Approval.ApprovalPrompt.Shown(Entry);

    public override string ToString() => Display;
}
