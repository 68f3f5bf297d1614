/*
 * Turns a client's launch arguments into the vaults it may read. A lone "--all-vaults" yields the
 * shared Everything value. Named vaults give a restricted list. With neither, the client gets only
 * the vault it was handed.
 */
namespace Qualelia.Core.Clients;

/// <summary>
/// The vaults of which the Connect-with-AI client is to be shown only the entries marked
/// for AI; a client that did not ask is the owner, to be shown what there is.
/// </summary>
public sealed record McpVaultReach(bool AllVaults, IReadOnlyList<string> VaultPaths)
{
    public const string VaultOption = "--vault";
    public const string AllVaultsOption = "--all-vaults";

    public static McpVaultReach Everything { get; } = new(true, []);

    /// <summary>
    /// The reach of an argument list. A client that names no vault, and did not say to
    /// read them all, reaches only the one it was handed.
    /// </summary>
    public static McpVaultReach Of(IReadOnlyList<string> arguments, string? chosenVault)
    {
        ArgumentNullException.ThrowIfNull(arguments);
        var paths = new List<string>();
        var everything = false;
        for (var index = 0; index < arguments.Count; index++)
        {
            if (string.Equals(arguments[index], AllVaultsOption, StringComparison.Ordinal))
            {
                everything = true;
            }
            else if (arguments[index].StartsWith($"{VaultOption}=", StringComparison.Ordinal))
            {
                // "--vault=a.kdbx" keeps "a.kdbx", slicing past the option name and its equals
                // sign (7 + 1 = 8 characters).
                paths.Add(arguments[index][(VaultOption.Length + 1)..]);
            }
            else if (string.Equals(arguments[index], VaultOption, StringComparison.Ordinal) && index + 1 < arguments.Count)
            {
                // The pre-increment consumes the value so it is not rescanned as an option; a
                // trailing "--vault" with nothing after it is ignored.
                paths.Add(arguments[++index]);
            }
        }
        if (everything && paths.Count == 0)
        {
            return Everything;
        }
        // Named vaults win over "--all-vaults"; with no names and no chosen vault, the reach is an
        // empty restricted list.
        return new(false, paths.Count > 0 ? paths : string.IsNullOrEmpty(chosenVault) ? paths : [chosenVault]);
    }
}
