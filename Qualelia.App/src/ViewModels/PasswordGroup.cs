/*
 * One heading of the security page's password findings (weak, reused, expired) with its rows.
 */
namespace Qualelia.App.ViewModels;

/// <summary>The findings of one problem under its heading; Description says why they are there.</summary>
internal sealed record PasswordGroup(string Title, string Description, IReadOnlyList<PasswordRow> Rows);
