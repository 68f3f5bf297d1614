/*
 * Decides on Windows whether a program file on disk carries a valid Authenticode signature. It
 * builds a WINTRUST_FILE_INFO in unmanaged memory and points a WINTRUST_DATA at it. It then calls
 * WinVerifyTrust twice, once to verify and once to close the state. Only a valid verdict goes on
 * to read the certificate subject.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using Qualelia.Core.Audit;

namespace Qualelia.Core.Ipc;

/// <summary>
/// WinVerifyTrust with the generic v2 action, judging the signature of a program's image file on disk, opened through
/// the file-path structure. The state object the verify call opens is closed again right after it.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class WindowsCodeSignatures : ICodeSignatures
{
    // TRUST_E_NOSIGNATURE, the result that means there is no signature to speak of rather than one that fails.
    private const int _noSignature = unchecked((int)0x800B0100);
    private const uint _noInterface = 2;   // WTD_UI_NONE
    /// <summary>
    /// Zero is WTD_REVOKE_NONE, so no revocation check is requested.
    /// </summary>
    private const uint _noRevocationCheck = 0;
    private const uint _file = 1;           // WTD_CHOICE_FILE
    private const uint _verify = 1;         // WTD_STATEACTION_VERIFY
    private const uint _close = 2;          // WTD_STATEACTION_CLOSE

    // Wire contract with WinTrust, not an API this wrapper defines. WTD_CACHE_ONLY_URL_RETRIEVAL stops the chain
    // builder fetching revocation over HTTP, which no pipe client can be left waiting on.
    private const uint _cacheOnlyRetrieval = 0x00001000;

    // WINTRUST_ACTION_GENERIC_VERIFY_V2.
    private static readonly Guid _genericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    /// <summary>
    /// wintrust.dll is loaded only from the system directory, never from beside the program or the
    /// working directory.
    /// </summary>
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    [DllImport("wintrust.dll", ExactSpelling = true)]
    private static extern int WinVerifyTrust(nint window, ref Guid action, ref TrustData data);

    public (CallerSignature Signature, string SignedBy) Check(string executable, MacAuditToken? running)
    {
        ArgumentNullException.ThrowIfNull(executable);

        // Both blocks are unmanaged, so the pointers stay fixed across the native calls. The
        // finally block frees them on every exit, including exceptions.
        var image = Marshal.StringToHGlobalUni(executable);
        var descriptor = Marshal.AllocHGlobal(Marshal.SizeOf<TrustFile>());
        try
        {
            // fDeleteOld is false because the newly allocated block holds no earlier structure to
            // release.
            Marshal.StructureToPtr(new TrustFile
            {
                Size = (uint)Marshal.SizeOf<TrustFile>(),
                Path = image,
            }, descriptor, false);

            var data = new TrustData
            {
                Size = (uint)Marshal.SizeOf<TrustData>(),
                UiChoice = _noInterface,
                RevocationChecks = _noRevocationCheck,
                UnionChoice = _file,
                File = descriptor,
                StateAction = _verify,
                ProviderFlags = _cacheOnlyRetrieval,
            };
            // Copied to a local because a static readonly field cannot be passed by ref outside a
            // constructor.
            var action = _genericVerifyV2;
            // -1 is INVALID_HANDLE_VALUE, which together with WTD_UI_NONE means no window and no
            // prompt.
            var trusted = WinVerifyTrust(-1, ref action, ref data);

            // The verify call left its state in StateData, and this second call on the same struct
            // releases it. Its result is ignored.
            data.StateAction = _close;
            WinVerifyTrust(-1, ref action, ref data);

            // Zero alone means trusted. TRUST_E_NOSIGNATURE maps to NotSigned, and every other
            // code maps to Invalid.
            return trusted switch
            {
                _noSignature => (CallerSignature.NotSigned, null),
                0 => (CallerSignature.Valid, SignerOf(executable)),
                _ => (CallerSignature.Invalid, null),
            };
        }
        finally
        {
            Marshal.FreeHGlobal(descriptor);
            Marshal.FreeHGlobal(image);
        }
    }

    /// <summary>
    /// The name on the certificate. This is what appears in the audit log, never the trust decision.
    /// </summary>
    private static string? SignerOf(string executable)
    {
        // If reading the embedded certificate throws a CryptographicException, the subject is null
        // and the Valid verdict stands.
        try
        {
            using var signer = X509Certificate.CreateFromSignedFile(executable);
            return signer.Subject;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }

    // WINTRUST_DATA, wintrust.h.
    private struct TrustData
    {
        public uint Size;
        public nint PolicyCallbackData;
        public nint SipClientData;
        public uint UiChoice;
        public uint RevocationChecks;
        public uint UnionChoice;
        public nint File;
        public uint StateAction;
        /// <summary>
        /// Filled by the verify call and read by the close call, so both calls must share one
        /// struct value.
        /// </summary>
        public nint StateData;
        public nint UrlReference;
        public uint ProviderFlags;
        public uint UiContext;
        public nint SignatureSettings;
    }

    // WINTRUST_FILE_INFO, wintrust.h.
    private struct TrustFile
    {
        /// <summary>
        /// Handle and KnownSubject stay zero, so WinTrust opens the file from Path itself.
        /// </summary>
        public uint Size;
        public nint Path;
        public nint Handle;
        public nint KnownSubject;
    }
}
