/*
 * Frames messages on a pipe: each is a 4-byte little-endian length followed by that many bytes.
 * Reads return null at a clean end of stream; a stream that ends inside a frame, or a length
 * beyond the limit, throws. Writes are serialised, so two writers never interleave their frames.
 */
using System.Buffers.Binary;

namespace Qualelia.Core.Ipc;

/// <summary>Length-prefixed frames over one stream.</summary>
public sealed class MessageFramer : IDisposable
{
    /// <summary>The longest frame either side takes.</summary>
    public const int MaxLength = 16 * 1024 * 1024;

    private readonly Stream _stream;
    private readonly bool _ownsStream;
    private readonly SemaphoreSlim _writing = new(1, 1);

    /// <param name="stream">The pipe.</param>
    /// <param name="ownsStream">Whether <see cref="Dispose"/> disposes the stream too.</param>
    public MessageFramer(Stream stream, bool ownsStream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        _stream = stream;
        _ownsStream = ownsStream;
    }

    /// <summary>The next frame, or null once the other side has closed.</summary>
    public async ValueTask<byte[]?> ReadAsync(CancellationToken cancellationToken)
    {
        var prefix = new byte[4];
        var read = await _stream.ReadAtLeastAsync(prefix, 4, throwOnEndOfStream: false, cancellationToken).ConfigureAwait(false);
        if (read == 0)
        {
            return null;
        }

        if (read < 4)
        {
            throw new EndOfStreamException("the pipe closed inside a frame's length");
        }

        var length = BinaryPrimitives.ReadInt32LittleEndian(prefix);
        if (length is < 0 or > MaxLength)
        {
            throw new InvalidDataException($"a frame of {length} bytes is not one qualelia takes");
        }

        var frame = new byte[length];
        await _stream.ReadExactlyAsync(frame, cancellationToken).ConfigureAwait(false);
        return frame;
    }

    /// <summary>Writes <paramref name="frame"/> as one frame and flushes it.</summary>
    public async ValueTask WriteAsync(byte[] frame, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(frame);
        if (frame.Length > MaxLength)
        {
            throw new InvalidDataException($"a frame of {frame.Length} bytes is not one qualelia sends");
        }

        var whole = new byte[4 + frame.Length];
        BinaryPrimitives.WriteInt32LittleEndian(whole, frame.Length);
        frame.CopyTo(whole, 4);
        await _writing.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await _stream.WriteAsync(whole, cancellationToken).ConfigureAwait(false);
            await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _writing.Release();
            Array.Clear(whole);
        }
    }

    public void Dispose()
    {
        _writing.Dispose();
        if (_ownsStream)
        {
            _stream.Dispose();
        }
    }
}
