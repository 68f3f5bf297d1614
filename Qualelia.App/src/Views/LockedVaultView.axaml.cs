/*
 * The page for a locked vault of the set: its unlock form, in place of the vault's items, so it can
 * be opened again without leaving the others.
 */
using Avalonia.Controls;

namespace Qualelia.App.Views;

/// <summary>A locked vault's page: the form that unlocks it.</summary>
internal sealed partial class LockedVaultView : UserControl
{
    public LockedVaultView() => InitializeComponent();
}
