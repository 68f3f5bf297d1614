/*
 * Holds exported vault data as fields, passkeys, attachments and dated entry versions. Their
 * ToString overrides return only a name, a fixed label or a timestamp, never values, private keys
 * or passwords.
 */
using System.Globalization;
using System.Security.Cryptography;

namespace Qualelia.Core.Import;

public sealed record ExportField(string Name, string Value, bool Protect = true)
{
    public override string ToString() => Name;
}

public sealed record ExportPasskey(string CredentialId, string PrivateKeyPem, string? RelyingParty, string? Username, string? UserHandle)
{
    public override string ToString() => "passkey";
}

public sealed class ExportAttachment
{
    private readonly byte[] _content;

    public ExportAttachment(string name, byte[] content)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(content);
        Name = name;
        // The caller's array is stored without a copy, so Content, Bytes and Zero all act on that
        // same buffer.
        _content = content;
    }

    public string Name { get; }

    public int Size => _content.Length;

    public ReadOnlyMemory<byte> Content => _content;
    internal byte[] Bytes => _content;

    public override string ToString() => Name;

    internal void Zero()
    {
        // Overwrites every byte with zero in place; Size still reports the original length
        // afterwards.
        CryptographicOperations.ZeroMemory(_content);
    }
}

public sealed record ExportVersion(DateTimeOffset Modified, string? Username,
    string? Password, string? Url, string? Notes)
{
    /// <summary>
    /// The round-trip format with invariant culture yields the same text on any locale.
    /// </summary>
    public override string ToString() => Modified.ToString("O", CultureInfo.InvariantCulture);
}
