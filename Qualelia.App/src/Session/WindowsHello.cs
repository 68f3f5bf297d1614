/*
 * Quick unlock through Windows Hello: one key in the Microsoft Passport key storage provider per
 * challenge, made (and confirmed by the person) in Make, and asked to sign the challenge's hash in
 * Answer. The signature is the released secret; an RSA PKCS#1 signature of the same hash under the
 * same key is always the same bytes, so Make and Answer release equal secrets. Forget deletes the
 * key. Everything goes through ncrypt.dll, so this compiles everywhere and runs only on Windows.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace Qualelia.App.Session;

/// <summary>Windows Hello as the machine's quick-unlock key store.</summary>
[SupportedOSPlatform("windows")]
internal sealed partial class WindowsHello : IQuickUnlockKeys
{
    /// <summary>
    /// The provider every call opens. IsAvailable and Call both treat a nonzero status from opening
    /// it as no Windows Hello.
    /// </summary>
    private const string _provider = "Microsoft Passport Key Storage Provider";
    private const int _overwrite = 0x80;
    private const int _pkcs1 = 0x2;
    /// <summary>
    /// Call maps these statuses to Cancelled and Gone, and zero to Released. Any other status goes
    /// through Failed.
    /// </summary>
    private const int _userCancelled = unchecked((int)0x80090036);
    private const int _badKeyset = unchecked((int)0x80090016);
    private const int _notFound = unchecked((int)0x80090011);

    /// <summary>
    /// Told of each status Call cannot map, as a CryptographicException with the class name as the
    /// site.
    /// </summary>
    private readonly Action<Exception, string>? _unexpected;

    internal WindowsHello(Action<Exception, string>? unexpected = null) => _unexpected = unexpected;

    public string Name => "Windows Hello";

    public bool IsAvailable()
    {
        // Off Windows it answers false at once. On Windows it opens the provider and frees it
        // again right away, just to prove it opens.
        if (!OperatingSystem.IsWindows())
            return false;
        try
        {
            if (NCryptOpenStorageProvider(out var provider, _provider, 0) != 0)
                return false;
            NCryptFreeObject(provider);
            return true;
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Make creates the RSA key under the challenge's name, sets its size and finalizes it. On
    /// Released it signs through Answer, so the caller gets the secret in the same call. Any other
    /// outcome is returned with key still null.
    /// </summary>
    public KeyOutcome Make(byte[] challenge, out byte[]? key)
    {
        key = null;
        return Call(provider =>
        {
            var status = NCryptCreatePersistedKey(provider, out var made, "RSA", KeyName(challenge), 0, _overwrite);
            if (status != 0)
                return status;
            try
            {
                // The Length property takes the key size as the four bytes of an int, in the
                // machine's byte order.
                var bits = BitConverter.GetBytes(2048);
                status = NCryptSetProperty(made, "Length", bits, bits.Length, 0);
                return status != 0 ? status : NCryptFinalizeKey(made, 0);
            }
            finally
            {
                // The handle is freed whether or not finalizing succeeded. A finalized key stays
                // stored in the provider under its name.
                NCryptFreeObject(made);
            }
        }) is var outcome && outcome == KeyOutcome.Released
            ? Answer(challenge, out key)
            : outcome;
    }

    public KeyOutcome Answer(byte[] challenge, out byte[]? key)
    {
        // Written inside the callback, and read after Call returns.
        byte[]? signed = null;
        var outcome = Call(provider =>
        {
            var status = NCryptOpenKey(provider, out var opened, KeyName(challenge), 0, 0);
            if (status != 0)
                return status;
            try
            {
                var hash = SHA256.HashData(challenge);
                // The padding points at a native UTF-16 copy of the hash name. The finally below
                // frees that copy, even when signing fails.
                var padding = new PaddingInfo { Algorithm = Marshal.StringToHGlobalUni("SHA256") };
                try
                {
                    // The first call passes a null buffer only to learn the signature length. The
                    // second call fills a buffer of exactly that length.
                    status = NCryptSignHash(opened, ref padding, hash, hash.Length, null, 0, out var length, _pkcs1);
                    if (status != 0)
                        return status;
                    signed = new byte[length];
                    return NCryptSignHash(opened, ref padding, hash, hash.Length, signed, signed.Length, out _, _pkcs1);
                }
                finally
                {
                    Marshal.FreeHGlobal(padding.Algorithm);
                }
            }
            finally
            {
                NCryptFreeObject(opened);
            }
        });
        // signed can already be allocated when the second call fails. It is handed out only when
        // the whole callback returned zero.
        key = outcome == KeyOutcome.Released ? signed : null;
        return outcome;
    }

    /// <summary>
    /// Forget returns nothing, so Call's outcome, including Unavailable or a failure already
    /// reported, never reaches the caller.
    /// </summary>
    public void Forget(byte[] challenge) => Call(provider =>
    {
        var status = NCryptOpenKey(provider, out var opened, KeyName(challenge), 0, 0);
        // Deleting frees the handle; a key that is not there is already forgotten.
        return status != 0 ? 0 : NCryptDeleteKey(opened, 0);
    });

    /// <summary>Runs <paramref name="work"/> with the provider open, and says how it ended.</summary>
    private KeyOutcome Call(Func<nint, int> work)
    {
        try
        {
            if (NCryptOpenStorageProvider(out var provider, _provider, 0) != 0)
                return KeyOutcome.Unavailable;
            try
            {
                // The callback returns the raw native status, and the switch turns it into an
                // outcome. For example, a person dismissing the Hello prompt yields Cancelled.
                return work(provider) switch
                {
                    0 => KeyOutcome.Released,
                    _userCancelled => KeyOutcome.Cancelled,
                    _badKeyset or _notFound => KeyOutcome.Gone,
                    var status => Failed(status),
                };
            }
            finally
            {
                // Freed last, after the callback has freed its own key handle.
                NCryptFreeObject(provider);
            }
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            // A missing ncrypt.dll or entry point becomes Unavailable rather than an exception.
            return KeyOutcome.Unavailable;
        }
    }

    private KeyOutcome Failed(int status)
    {
        _unexpected?.Invoke(new CryptographicException(status), nameof(WindowsHello));
        return KeyOutcome.Failed;
    }

    /// <summary>
    /// The name ends in 32 lowercase hex characters, taken from the first 16 bytes of the
    /// challenge's SHA-256. The same challenge always finds the same key, and the name holds a hash
    /// prefix, not the challenge.
    /// </summary>
    private static string KeyName(byte[] challenge) =>
        "qualelia-quick-unlock-" + Convert.ToHexStringLower(SHA256.HashData(challenge), 0, 16);

    /// <summary>
    /// One pointer field in sequential layout: the hash algorithm name that NCryptSignHash reads
    /// for PKCS#1 padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PaddingInfo
    {
        internal nint Algorithm;
    }

    /// <summary>
    /// Each import returns the native status, zero on success. Strings are passed as UTF-16.
    /// </summary>
    [LibraryImport("ncrypt.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int NCryptOpenStorageProvider(out nint provider, string name, int flags);

    [LibraryImport("ncrypt.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int NCryptCreatePersistedKey(nint provider, out nint key, string algorithm, string name, int keySpec, int flags);

    [LibraryImport("ncrypt.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int NCryptSetProperty(nint handle, string property, byte[] value, int length, int flags);

    [LibraryImport("ncrypt.dll")]
    private static partial int NCryptFinalizeKey(nint key, int flags);

    [LibraryImport("ncrypt.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int NCryptOpenKey(nint provider, out nint key, string name, int keySpec, int flags);

    [LibraryImport("ncrypt.dll")]
    private static partial int NCryptSignHash(nint key, ref PaddingInfo padding, byte[] hash, int hashLength,
        byte[]? signature, int signatureLength, out int written, int flags);

    [LibraryImport("ncrypt.dll")]
    private static partial int NCryptDeleteKey(nint key, int flags);

    [LibraryImport("ncrypt.dll")]
    private static partial int NCryptFreeObject(nint handle);
}
