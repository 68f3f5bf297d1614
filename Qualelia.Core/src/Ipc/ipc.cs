/*
 * Defines the approver pipe's message kinds and how browser requests end, plus the interfaces
 * behind checking a caller's code signature and reading facts about its process tree.
 */
using Qualelia.Core.Audit;
using System.Buffers.Binary;

namespace Qualelia.Core.Ipc;

/// <summary>The kinds of message the approver pipe carries.</summary>
public enum ApproverMessageKind
{
    /// <summary>
    /// Unknown is zero, so a kind never set reads as Unknown.
    /// </summary>
    Unknown,
    Names,

    /// <summary>One entry's current password.</summary>
    Credential,

    Attach,

    /// <summary>Everything an entry attaches to a program's environment.</summary>
    Env,

    /// <summary>
    /// Lock is pinned at 7, so the members after it run EnvProfile 8, TokenEnv 9, Run 10, Withdraw
    /// 11.
    /// </summary>
    Lock = 7,

    EnvProfile,

    TokenEnv,
    Run,

    Withdraw,
    /// <summary>
    /// Edit is pinned at 14, and the rest follow from BrowserPair at 15 to ShellAlive at 27.
    /// </summary>
    Edit = 14,
    BrowserPair,
    BrowserCheck,
    BrowserList,
    BrowserLock,
    RulesChange,
    Save,
    Find,
    Set,
    ItemChange,
    BrowserRelease,
    BrowserShow,
    ShellLoad,
    ShellAlive,
}

/// <summary>How one of the browser's requests ended.</summary>
public enum BrowserOutcome { Done, Locked, Refused, NotPaired, Withdrawn }

/// <summary>Where the search window opens.</summary>
public enum BrowserShow { Open, NewLogin, Unlock, Passwords }

/// <summary>Whose signature the connecting process stands behind.</summary>
internal interface ICodeSignatures
{
    (CallerSignature Signature, string SignedBy) Check(string executable, MacAuditToken? running);
}

/// <summary>Facts about a process and its ancestors.</summary>
internal interface IProcessTree
{
    ProcessFacts Of(int pid);
}

/// <summary>What one change does to the settings document.</summary>
public enum RulesChangeKind { RunOn, RunOff, Remove, Set, Forget }

/// <summary>Which shell is being set up.</summary>
public enum ShellKind { Unknown, Zsh, Bash, Fish, PowerShell }
