/*
 * Describes the data behind the share history list and the field picker. SharingRow is an
 * immutable record: its computed members derive the tone flags and button label from stored
 * values, and IsConfirming and Receipt are init-only, so changing them means building a new row
 * with a with-expression. ShareFieldChoice is a mutable checkbox model whose IsChecked change
 * notifications come from the toolkit's source generator.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Qualelia.App.Resources;

namespace Qualelia.App.ViewModels;

/// <summary>
/// One row in Share history: what was shared, its details, its status and
/// whether its link still opens.
/// </summary>
internal sealed record SharingRow(string Id, string What, string Detail, string Status, ShareStatusTone StatusTone, bool Opens)
{
    /// <summary>
    /// These let views bind to each tone as a plain bool. A tone that is neither Ok nor Info makes
    /// both false.
    /// </summary>
    internal bool IsOk => StatusTone == ShareStatusTone.Ok;
    internal bool IsInfo => StatusTone == ShareStatusTone.Info;

    /// <summary>
    /// What the row's single action button says: a row whose link still opens
    /// offers to revoke it, any other row only offers to remove it.
    /// </summary>
    internal string RevokeLabel => Opens ? Strings.RevokeEllipsis : Strings.Remove;

    /// <summary>
    /// Whether this row is asking for its remove/revoke action to be confirmed
    /// before it runs.
    /// </summary>
    internal bool IsConfirming { get; init; }

    /// <summary>
    /// What the confirmation for this row's action says, naming the item whose
    /// link is about to stop working.
    /// </summary>
    internal string ConfirmText => "Revoke the link to " + What + "? It stops working for good.";

    /// <summary>
    /// A short message shown on the row after an action on it has run.
    /// </summary>
    internal string Receipt { get; init; } = string.Empty;
}

/// <summary>
/// One field that can be included in a share, offered to the user as a checkbox.
/// </summary>
internal sealed partial class ShareFieldChoice : ObservableObject
{
    public ShareFieldChoice(string Name, string Label)
    {
        // The parameters share the property names, so this. is required; without it each parameter
        // would be assigned to itself and the property left unset.
        this.Name = Name;
        this.Label = Label;
        // This sets the generated property in the constructor, before any handler can subscribe,
        // so no listener sees this first change.
        IsChecked = true;
    }

    /// <summary>Which field, as the hosting site names it: title, username, password…</summary>
    internal string Name { get; }

    /// <summary>
    /// The wording shown to the user, separate from <see cref="Name"/>,
    /// which is what the picker hands back to the site.
    /// </summary>
    internal string Label { get; }

    /// <summary>
    /// Whether the field is included; every field starts selected.
    /// </summary>
    [ObservableProperty]
    internal partial bool IsChecked { get; set; }
}
