/*
 * Models the command-line link: each platform's ICliLink reads what stands at its path, creates or
 * replaces the link, and can record the current copy as the one named. Its outcomes and refusals
 * say what was done or why nothing was tried.
 */
namespace Qualelia.Core.Linking;

/// <summary>Why a link was refused rather than tried.</summary>
public enum CliLinkRefusal { NotQualelia, BackupExists, Translocated, UnsafeProgram }

/// <summary>What changing the link did or would have done.</summary>
public enum CliLinkOutcome { Linked, AlreadyLinked, Replaced, Cancelled, Refused, Failed }

/// <summary>What is at the link's path, or can be established about it.</summary>
public enum CliLinkState { Absent, ThisCopy, OtherCopy, Foreign }

/// <summary>
/// One platform's command-line link.
/// </summary>
public interface ICliLink
{
    string LinkPath { get; }

    /// <summary>Where a displaced copy goes. Null where no platform offers the backup.</summary>
    string? BackupPath { get; }

    CliLinkStatus Read();
    CliLinkResult Link();
    CliLinkResult Replace();

    /// <summary>
    /// Records the current copy as the one the link names. False when this copy should not
    /// be the one linked.
    /// </summary>
    bool KeepCurrent();
}
