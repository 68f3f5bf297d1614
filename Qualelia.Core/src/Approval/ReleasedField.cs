/*
 * Holds a revealed field value in a SecretBuffer filled at construction and exposes it only as a
 * span over that buffer, never as a string. Dispose disposes the buffer, and IsZeroed reports the
 * buffer's state, so the owner disposes this when the dialog closes.
 */
namespace Qualelia.Core.Approval;

/// <summary>
/// A field's secret value, held by the host only until the dialog that revealed it closes —
/// then wiped, whichever way the dialog closed.
/// </summary>
/// <remarks>
/// Holds the value in a <see cref="SecretBuffer"/>; <see cref="Value"/> hands out the live span.
/// </remarks>
public sealed class ReleasedField : IDisposable
{
    private readonly SecretBuffer _value = new();

    public ReleasedField(string field, ReadOnlySpan<char> value)
    {
        ArgumentNullException.ThrowIfNull(field);
        Field = field;
        _value.Append(value);
    }

    public string Field { get; }

    /// <summary>An optional duration attached to the release; <c>null</c> when none was given.</summary>
    public TimeSpan? CurrentFor { get; init; }

    /// <summary>The live plaintext.</summary>
    public ReadOnlySpan<char> Value => _value.Value;

    /// <summary>Length in characters.</summary>
    public int Length => _value.Length;

    public bool IsZeroed => _value.IsZeroed;

    public void Dispose() => _value.Dispose();
}
