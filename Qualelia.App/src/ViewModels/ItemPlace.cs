/*
 * Names the places items can be listed under, including Trash, Favorites and Shared.
 */
namespace Qualelia.App.ViewModels;

internal enum ItemPlace
{
    All,
    Logins,
    ApiKeys,
    Environments,
    Notes,
    Servers,
    Databases,
    Trash,
    Favorites,
    Cards,

    /// <summary>Not one of the known kinds.</summary>
    Other,
    Shared,
}
