/*
 * Fixes the audit log's vocabulary: which outcome or step a request reached, the tool name written
 * for it, what a browser asked for, and whose signature stood behind the caller. Several members
 * carry fixed numbers, so their order matters wherever a numeric value is kept.
 */
namespace Qualelia.Core.Audit;

/// <summary>The method column's fixed vocabulary.</summary>
public enum AuditMethod
{
    /// <summary>The request reached the vault but it was locked, so nothing was returned.</summary>
    VaultLocked,

    NotImplemented,
    OutOfScope,
    InvalidRequest,

    /// <summary>One credential reached an assistant.</summary>
    Exposure,

    Prompt,
    AlwaysAllowed,
    TimedOut,
    Cancelled,
    NoApprover,
    Busy,
    Cooldown,
    Failed,
    /// <summary>
    /// NotInitialized is pinned at 15, so the count jumps past 13 and 14 and the members after it
    /// run on from 16: Undeliverable is 16, NoSession 17. Inserting a member above this line moves
    /// nothing below it, but inserting one below does.
    /// </summary>
    NotInitialized = 15,
    Undeliverable,
    NoSession,
    VaultChanged,
    Token,
    ShareCreated,
    ShareRevoked,
    InjectOnly,
    Automatic,
    RunOff,
    Narrowing,
    Unchanged,
    Unfillable,
    Merged,

    /// <summary>A request reached a step that is not switched on.</summary>
    NotArmed,

    /// <summary>The software asking has never been paired.</summary>
    NotPaired,

    Removed,
    AutomaticCommands,
    Allowed,
    Blocked,
    RulesChanged,
    Checkpoint,
    Folded,
    Expired,
    Compaction,
    Picked,
    Pressed,

    /// <summary>A decision taken once, for the terminal that asked, until it says it is done.</summary>
    ShellGrant,
    Protected,
    Unbound,
    Withdrawn,
}

/// <summary>The names the log writes in the tool column.</summary>
public static class AuditTools
{
    /// <summary>
    /// Const strings are copied into each caller when it is compiled, so a changed name reaches
    /// another assembly only once that assembly is rebuilt.
    /// </summary>
    public const string List = "list_entry_names";
    public const string Credential = "request_credential";
    public const string Run = "run";
    public const string AccessChange = "access_change";
    public const string Edit = "terminal_edit";
    public const string Merge = "vault_merge";
    public const string Browser = "browser";
    public const string Save = "request_save";
    public const string ItemChange = "request_item_change";
    public const string Find = "find_access";
    public const string Set = "request_linked_set";
    public const string Summary = "log_summary";
    public const string Removed = "log_removed";
    public const string Compaction = "log_compaction";
}

/// <summary>What a browser asked for, as the log records it.</summary>
public enum BrowserAct
{
    Pair = 0,
    Check = 1,
    Remove = 2,
    Fill = 3,
    /// <summary>
    /// List is set to 5, not 4, so a member added after Fill takes 4 without moving List.
    /// </summary>
    List = 5,
}

/// <summary>Whose signature the caller stood behind.</summary>
public enum CallerSignature
{
    /// <summary>No signing tool ran, or it did not answer.</summary>
    Unknown,
    NotSigned,
    AdHoc,
    Invalid,
    Valid,
}
