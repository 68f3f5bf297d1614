/*
 * Builds the one-line notice shown after a save that changed a vault file's format or dropped
 * another program's data. It picks one of three wordings from the two flags and ends each with
 * where the pre-save copy was kept.
 */
namespace Qualelia.Core;

/// <summary>What a save left out of a vault file, and where a copy from before the save was kept.</summary>
public sealed record VaultLeftBehind(VaultBackup Kept, bool OtherProgramsData, bool OldFormat)
{
    /// <summary>
    /// The single line about what was kept and what was left out, so that each thing is said the
    /// same way at every place that looks at the vault.
    /// </summary>
    public string Text
    {
        get
        {
            // This ends with its own period, so each wording below closes on it.
            var copy = $"at '{Kept.Path}', which stays among the vault's backups for up to about four weeks.";
            // Any pair with OldFormat false, including both flags false, takes the last wording.
            return (OtherProgramsData, OldFormat) switch
            {
                (true, true) => "qualelia saved this vault in the current KeePass format, which KeePass before 2.35 can't open, and left out data from another program that it can't keep. It kept a copy of the file from before the save, in the old format and with that data, " + copy,
                (false, true) => "qualelia saved this vault in the current KeePass format, which KeePass before 2.35 can't open. It kept a copy of the file in the old format " + copy,
                _ => "This vault held data from another program that qualelia can't keep, so the save left it out. qualelia kept a copy of the file from before the save, with that data, " + copy
            };
        }
    }
}
