/*
 * The vault groups qualelia keeps for itself (".qualelia" and everything under it: keys, records),
 * which no terminal, agent or listing reaches as items.
 */
namespace Qualelia.Core;

/// <summary>Groups reserved to qualelia.</summary>
public static class ReservedGroups
{
    public const string Root = ".qualelia";

    /// <summary>Whether <paramref name="groupPath"/> is a reserved group or lies inside one.</summary>
    public static bool IsReserved(string groupPath)
    {
        ArgumentNullException.ThrowIfNull(groupPath);
        var path = groupPath.TrimStart('/');
        return path.Equals(Root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(Root + "/", StringComparison.OrdinalIgnoreCase);
    }
}
