namespace Qualelia.App.ViewModels;

/// <summary>
/// The variable's name and the entry it comes from, as shown when a process asks for an
/// environment variable and as what a dismissal is recorded against.
/// </summary>
internal sealed record EnvApprovalKey(string Key, string Entry)
{
    /// <summary>
    /// What the tip names: the variable and, where there is one, the entry it comes from.
    /// </summary>
    internal string Tip => Entry.Length > 0 ? $"{Key} from {Entry}" : Key;
}
