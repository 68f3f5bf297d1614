namespace Qualelia.Core.Ipc;

/// <summary>
/// One process as the system reports it: its id, its parent's, its executable (null when it could
/// not be read), when it started in ticks since boot, and its controlling terminal (null when none).
/// </summary>
public sealed record ProcessFacts(int Pid, int Parent, string? Path, long? Started, long? Terminal);
