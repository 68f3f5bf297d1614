/*
 * Holds one crash report as its JSON bytes, along with the count, identity and day that the outbox
 * uses to merge, name and expire it.
 */
using System;
using System.Text;

namespace Qualelia.Core.CrashReports;

/// <summary>
/// One report, ready to hold and to send.
/// </summary>
public sealed class CrashReport
{
    private readonly byte[] _json;

    /// <summary>
    /// The array is stored as given, without a copy, so the caller must not change it afterwards.
    /// Json and Text both read this same array.
    /// </summary>
    internal CrashReport(byte[] json, int count, string identity, DateOnly occurredOn)
    {
        _json = json;
        Count = count;
        Identity = identity;
        OccurredOn = occurredOn;
    }

    /// <summary>The finished body — the exact bytes the client will send if this is delivered.</summary>
    public ReadOnlyMemory<byte> Json => _json;

    /// <summary>
    /// The same body as readable text, for the approval window. Derived from the bytes rather
    /// than stored beside them, so what the person reads can never be a second copy that has
    /// drifted from what would be sent.
    /// </summary>
    public string Text => Encoding.UTF8.GetString(_json);

    /// <summary>How many times this very crash happened, collapsed into this one file.</summary>
    public int Count { get; }

    internal string Identity { get; }

    internal DateOnly OccurredOn { get; }
}
