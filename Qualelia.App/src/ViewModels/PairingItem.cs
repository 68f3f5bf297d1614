/*
 * One paired browser row: its pairing name and identity, a one-line summary, and an observable
 * flag for the in-row removal confirmation.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Qualelia.App.ViewModels;

/// <summary>One paired browser, with the remove command carrying the row that asked.</summary>
internal sealed class PairingItem(string name, string browser, string identity, string used) : ObservableObject
{
    /// <summary>The row's name, which names the pairing, since one browser can hold several.</summary>
    internal string Name { get; } = name;

    internal string Identity { get; } = identity;
    /// <summary>
    /// Joins the browser and the usage text with a middle dot.
    /// </summary>
    internal string Summary { get; } = browser + " · " + used;

    /// <summary>Whether this row is asking the person to confirm removing, the table's in-row confirmation.</summary>
    internal bool IsConfirmingRemove { get; set => SetProperty(ref field, value); }
}
