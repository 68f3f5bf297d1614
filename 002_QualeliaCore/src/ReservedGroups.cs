/*
 * Names the folders the program keeps for itself inside a vault: .qualelia and everything under
 * it (.qualelia/keys, .qualelia/browsers). Entries there are records, never the user's items, so
 * listings, rotations and edits pass them by.
 */
namespace Qualelia.Core;

/// <summary>The vault folders that hold the program's own records.</summary>
public static class ReservedGroups
{
    /// <summary>The folder every reserved folder sits in.</summary>
    public const string Root = ".qualelia";

    /// <summary>Whether <paramref name="groupPath"/> is <see cref="Root"/> or a folder under it.</summary>
    public static bool IsReserved(string groupPath) =>
        string.Equals(groupPath, Root, StringComparison.Ordinal)
        || groupPath.StartsWith(Root + "/", StringComparison.Ordinal);
}
