/*
 * Verifies an audit log's chain line by line: every chained line's hash must be what its bytes and
 * the hash before it give, it must name the line before it, and its sequence must follow on. A
 * compaction line restarts the chain and stands for the lines it rewrote through its seal, which
 * the vault's key verifies; after it, lines are checked for their own hashes only until the chain
 * links again. Checkpoints are verified under the keys given. Foreign lines are passed over.
 */
namespace Qualelia.Core.Audit;

/// <summary>One thing wrong at one line (1-based).</summary>
public sealed record AuditChainFinding(int Line, AuditChainFault Fault)
{
    /// <summary>Whether the finding breaks the chain, rather than leaving a line unproved.</summary>
    public bool IsBreak => Fault is not (AuditChainFault.Unverifiable or AuditChainFault.Foreign);
}

/// <summary>What a verification found.</summary>
public sealed record AuditChainReport(AuditChainVerdict Verdict, string Error)
{
    public IReadOnlyList<AuditChainFinding> Findings { get; init; } = [];

    /// <summary>Lines written by a newer qualelia, which this one cannot check.</summary>
    public int Newer { get; init; }

    /// <summary>Whether the chain restarts at a compaction line that is not the log's first.</summary>
    public bool Rewritten { get; init; }

    /// <summary>The lines no checkpoint under the keys given stands behind; empty when no key was given.</summary>
    public IReadOnlySet<int> Unverified { get; init; } = new HashSet<int>();

    public AuditCompactionCheck Compaction { get; init; }
}

/// <summary>Checks an audit log's hash chain.</summary>
public static class AuditChainVerifier
{
    /// <summary>Verifies the log at <paramref name="path"/>, its checkpoints under <paramref name="checkpoints"/> when given.</summary>
    public static AuditChainReport Verify(string path, string? logName, AuditCheckpointKey? checkpoints)
    {
        ArgumentNullException.ThrowIfNull(path);
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return Verify(stream, logName ?? path, checkpoints is null ? [] : [checkpoints]);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return new AuditChainReport(AuditChainVerdict.Unreadable, exception.Message);
        }
    }

    /// <summary>Verifies the log in <paramref name="log"/>; <paramref name="logName"/> names it in errors.</summary>
    public static AuditChainReport Verify(Stream log, string? logName, IReadOnlyCollection<AuditCheckpointKey>? keys = null)
    {
        ArgumentNullException.ThrowIfNull(log);
        keys ??= [];
        using var copy = new MemoryStream();
        log.CopyTo(copy);
        var bytes = copy.ToArray();

        var findings = new List<AuditChainFinding>();
        var chained = new List<int>();
        var newer = 0;
        var rewritten = false;
        var compaction = AuditCompactionCheck.None;
        var lastSigned = 0;
        string? previous = null;
        long expected = 0;
        var compacted = false;
        var number = 0;
        for (var start = 0; start < bytes.Length; number++)
        {
            var end = Array.IndexOf(bytes, (byte)'\n', start);
            var line = bytes.AsSpan(start, (end < 0 ? bytes.Length : end) - start);
            start = end < 0 ? bytes.Length : end + 1;
            var at = number + 1;
            if (end < 0)
            {
                // A last line with no line feed is one whose writing was cut short.
                findings.Add(new AuditChainFinding(at, AuditChainFault.Torn));
                continue;
            }

            var inspected = AuditChain.Inspect(line);
            switch (inspected.Kind)
            {
                case AuditLineKind.Foreign:
                    continue;
                case AuditLineKind.Torn:
                    findings.Add(new AuditChainFinding(at, AuditChainFault.Torn));
                    continue;
                case AuditLineKind.Newer:
                    newer++;
                    previous = inspected.Hash.Length > 0 ? inspected.Hash : previous;
                    expected = inspected.Sequence + 1;
                    continue;
            }

            var body = line[..^AuditChain.TailWidth];
            if (AuditChain.HashOf(inspected.Previous, body) != inspected.Hash)
            {
                findings.Add(new AuditChainFinding(at, AuditChainFault.Altered));
            }

            if (AuditCompaction.TryRead(line, out var seal))
            {
                rewritten |= chained.Count > 0;
                var key = keys.FirstOrDefault(candidate => candidate.Vault == seal.Vault);
                compaction = key is null
                    ? keys.Count == 0 ? AuditCompactionCheck.NotChecked : AuditCompactionCheck.OtherVault
                    : AuditCompaction.Verifies(key, seal) ? AuditCompactionCheck.Verified : AuditCompactionCheck.Failed;
                if (compaction == AuditCompactionCheck.Failed)
                {
                    findings.Add(new AuditChainFinding(at, AuditChainFault.Forged));
                }

                compacted = true;
            }
            else if (previous is null ? inspected.Previous != AuditChain.Genesis && !compacted : inspected.Previous != previous)
            {
                // Past a compaction the rewritten lines keep the links they had, which point at
                // lines that are gone; the seal stands for them instead.
                if (!compacted)
                {
                    findings.Add(new AuditChainFinding(at, previous is null ? AuditChainFault.Restarted : AuditChainFault.Unlinked));
                }
            }
            else if (!compacted && inspected.Sequence != expected)
            {
                findings.Add(new AuditChainFinding(at, AuditChainFault.SequenceGap));
            }
            else if (previous is not null && inspected.Previous == previous && compacted && chained.Count > 0)
            {
                // Linked again: from here on the chain is checked link by link.
                compacted = false;
            }

            if (AuditCheckpoint.TryRead(line, out var vault, out var mac))
            {
                var key = keys.FirstOrDefault(candidate => candidate.Vault == vault);
                if (key is not null && AuditCheckpoint.Verifies(key, inspected.Sequence, inspected.Previous, mac))
                {
                    lastSigned = at;
                }
                else if (key is not null)
                {
                    findings.Add(new AuditChainFinding(at, AuditChainFault.Forged));
                }
            }

            chained.Add(at);
            previous = inspected.Hash;
            expected = inspected.Sequence + 1;
        }

        var breaks = findings.Where(static finding => finding.IsBreak).ToList();
        var verdict = breaks.Count > 0 ? AuditChainVerdict.Broken : chained.Count == 0 ? AuditChainVerdict.Empty : AuditChainVerdict.Intact;
        return new AuditChainReport(verdict, breaks.Count > 0 ? $"{logName}: line {breaks[0].Line} is {breaks[0].Fault.ToString().ToLowerInvariant()}" : string.Empty)
        {
            Findings = findings,
            Newer = newer,
            Rewritten = rewritten,
            Unverified = keys.Count == 0 ? new HashSet<int>() : chained.Where(line => line > lastSigned).ToHashSet(),
            Compaction = compaction,
        };
    }
}
