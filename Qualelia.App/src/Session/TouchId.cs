/*
 * Gives the vault a quick-unlock key held in the macOS keychain behind a biometric access control,
 * reached by direct calls into Security, CoreFoundation, LocalAuthentication and the Objective-C
 * runtime. Make files a fresh random key under an account hashed from the challenge, reads it back
 * through a Touch ID prompt and keeps it only if the bytes match; Answer later reads the same
 * item, and Forget deletes it. Every native call passes through Call, which wraps it in an
 * autorelease pool and turns any exception into a reported failure with a fallback status. Outcome
 * turns statuses into KeyOutcome values, and unknown ones reach the optional callback as Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
namespace Qualelia.App.Session;
/// <summary>
/// Where the vault key turns by Touch ID. A secret this process added to the
/// Data-Protection keychain under a biometry-current-set access control: read it
/// back and the operating system asks. Each keychain call runs inside its own
/// autorelease pool, so nothing is left behind for a loop that never drains.
/// </summary>
[SupportedOSPlatform("macos")]
internal sealed class TouchId : IQuickUnlockKeys
{
    /// <summary>
    /// Keychain status codes this class compares against; Outcome maps the ones callers need to
    /// tell apart, and DuplicateItem is handled inside Make only.
    /// </summary>
    internal const int Succeeded = 0;
    internal const int UserCanceled = -128;
    internal const int ItemNotFound = -25300;
    internal const int DuplicateItem = -25299;
    internal const int InteractionNotAllowed = -25308;
    internal const int NotAvailable = -25291;
    internal const int MissingEntitlement = -34018;
    /// <summary>
    /// Built once from the home folder, so every item this instance adds, reads or deletes shares
    /// one service name.
    /// </summary>
    private readonly string _service;
    /// <summary>
    /// May be null, in which case exceptions and unknown statuses are dropped silently and only the
    /// returned outcome shows them.
    /// </summary>
    private readonly Action<Exception, string>? _unexpected;
    /// <summary>
    /// Caches the probe result, so the add-and-delete test runs at most once per instance and only
    /// when IsAvailable first gets past the biometrics check.
    /// </summary>
    private readonly Lazy<bool> _admitted;
    internal TouchId(string home, Action<Exception, string>? unexpected = null)
    {
        ArgumentNullException.ThrowIfNull(home);
        _service = ServiceFor(home);
        _unexpected = unexpected;
        _admitted = new Lazy<bool>(() => Probe() == Succeeded);
        // Deleting with no account matches every item under this service, so constructing an
        // instance wipes any enrollment left from before; Call swallows and reports a failure here
        // instead of throwing.
        Call(() => Delete(null));
    }
    public string Name => MachineQuickUnlock.TouchIdName;
    /// <summary>
    /// The full path loses a trailing separator before hashing, so "/vaults/a/" and "/vaults/a"
    /// give the same service: the prefix plus the first 16 lowercase hex digits of the path's
    /// SHA-256.
    /// </summary>
    internal static string ServiceFor(string home) =>
        ServicePrefix + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(home))))).Substring(0, 16);
    /// <summary>
    /// What a keychain status means. Entitlement trouble and a user in another
    /// window are the same refusal — this key is not there right now, and the
    /// terms path is the one that works. A cancel is a decision, not a fault.
    /// </summary>
    internal static KeyOutcome? Outcome(int status) => status switch
    {
        Succeeded => KeyOutcome.Released,
        UserCanceled => KeyOutcome.Cancelled,
        ItemNotFound => KeyOutcome.Gone,
        NotAvailable or MissingEntitlement or InteractionNotAllowed => KeyOutcome.Unavailable,
        _ => null,
    };
    /// <summary>
    /// Whether this app could hold a keychain secret at all: add one without
    /// asking first and remove it. Without the keychain entitlement the
    /// operating system refuses that.
    /// </summary>
    internal int Probe() => Call(() =>
    {
        // The first delete clears a probe item a crashed earlier run may have left, which would
        // otherwise make the add return DuplicateItem and the probe fail.
        Delete(ProbeAccount);
        int status = AddPlain(ProbeAccount);
        Delete(ProbeAccount);
        // An exception counts as MissingEntitlement, so a probe that throws leaves the app marked
        // as not admitted.
        return status;
    }, MissingEntitlement);
    /// <summary>
    /// The &amp;&amp; short-circuits, so the keychain probe is never made on a machine where
    /// biometrics cannot be evaluated.
    /// </summary>
    public bool IsAvailable() => Call(CanEvaluateBiometrics, false) && _admitted.Value;
    public KeyOutcome Make(byte[] challenge, out byte[]? key)
    {
        ArgumentNullException.ThrowIfNull(challenge);
        key = null;
        // The same challenge always maps to the same account, so Make, Answer and Forget for one
        // challenge address one item.
        string account = Account(challenge);
        byte[] made = RandomNumberGenerator.GetBytes(KeyLength);
        try
        {
            // If the add throws, NotAvailable stands in and the caller receives Unavailable.
            int added = Call(() => Add(account, made), NotAvailable);
            // An earlier enrollment under the same challenge is this app's to
            // remove, so it is replaced.
            if (added == DuplicateItem)
            {
                // Only one retry is made; a second DuplicateItem falls through to Report as an
                // unexpected status.
                Call(() => Delete(account));
                added = Call(() => Add(account, made), NotAvailable);
            }
            if (added != Succeeded)
            {
                return Report(added);
            }
            // Reading back triggers the biometric prompt, so the user confirms the enrollment and
            // the item is shown to be readable under its access control.
            KeyOutcome read = Read(account, MakeReason, out byte[]? back);
            if (read != KeyOutcome.Released || back == null
                || !CryptographicOperations.FixedTimeEquals(back, made))
            {
                CryptographicOperations.ZeroMemory(back);
                // The proof failed: the enrollment is removed again.
                Call(() => Delete(account));
                // A cancel or an unavailable keychain passes through as is; only a successful read
                // with wrong or missing bytes becomes Failed.
                return read == KeyOutcome.Released ? KeyOutcome.Failed : read;
            }
            // The read-back array is handed out, while the generated copy is zeroed in the finally
            // below, so only one copy of the key stays alive and the caller owns it.
            key = back;
            return KeyOutcome.Released;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(made);
        }
    }
    public KeyOutcome Answer(byte[] challenge, out byte[]? key)
    {
        ArgumentNullException.ThrowIfNull(challenge);
        return Read(Account(challenge), AnswerReason, out key);
    }
    public void Forget(byte[] challenge)
    {
        ArgumentNullException.ThrowIfNull(challenge);
        string account = Account(challenge);
        Call(() => Delete(account));
    }
    private KeyOutcome Read(string account, string reason, out byte[]? key)
    {
        byte[]? read = null;
        // An exception counts as NotAvailable; read stays null unless CopyData got as far as
        // filling it.
        int status = Call(() => CopyData(account, reason, out read), NotAvailable);
        key = null;
        if (status != Succeeded)
        {
            CryptographicOperations.ZeroMemory(read);
            return Report(status);
        }
        // Anything but exactly KeyLength bytes, for instance a one-byte value, is rejected rather
        // than used as a key.
        if (read == null || read.Length != KeyLength)
        {
            CryptographicOperations.ZeroMemory(read);
            return KeyOutcome.Failed;
        }
        key = read;
        return KeyOutcome.Released;
    }
    private KeyOutcome Report(int status)
    {
        if (Outcome(status) is { } known)
        {
            return known;
        }
        // The raw status travels as the exception's HResult, so the callback can record which code
        // was returned.
        _unexpected?.Invoke(new InvalidOperationException($"A keychain call failed.") { HResult = status },
            CrashReporting.TouchIdSite);
        return KeyOutcome.Failed;
    }
    /// <summary>
    /// The fallback of 0 is never read; this overload exists so void calls get the same pool and
    /// exception handling.
    /// </summary>
    private void Call(Action call) => Call(() =>
    {
        call();
        return 0;
    }, 0);
    private T Call<T>(Func<T> call, T fallback)
    {
        // The pool is pushed before and popped in the finally, so objects the frameworks
        // autorelease during one call are drained even when it throws.
        nint pool = AutoreleasePoolPush();
        try
        {
            return call();
        }
        catch (Exception failure)
        {
            _unexpected?.Invoke(failure, CrashReporting.TouchIdSite);
            return fallback;
        }
        finally
        {
            AutoreleasePoolPop(pool);
        }
    }
    private static string Account(byte[] challenge) =>
        Convert.ToHexStringLower(SHA256.HashData(challenge));
    /// <summary>
    /// Whether biometrics could answer at all, asked the way that evaluation
    /// asks it. When they cannot — Touch ID off or never enrolled — the prompt
    /// is never offered: the key would be filed and then refused.
    /// </summary>
    private static bool CanEvaluateBiometrics()
    {
        nint context = NewContext(null);
        try
        {
            // Passing 0 for the error argument means no error object is requested, only the
            // yes-or-no answer.
            return SendForBool(context, Sel("canEvaluatePolicy:error:"), BiometricsPolicy, 0) != 0;
        }
        finally
        {
            // The context came from alloc/init, so it is owned here and released even if the check
            // throws.
            Send(context, Sel("release"));
        }
    }
    private int Add(string account, byte[] key)
    {
        nint control = SecAccessControlCreateWithFlags(0,
            Constant(SecurityFramework, "kSecAttrAccessibleWhenUnlockedThisDeviceOnly"),
            BiometryCurrentSet, out nint failure);
        // With no access control the item cannot be protected by biometrics, so the add is not
        // tried and the caller sees Unavailable.
        if (control == 0)
        {
            ReleaseIfAny(failure);
            return NotAvailable;
        }
        // The array is pinned because the CFData wraps its memory without copying; the null
        // deallocator keeps CoreFoundation from freeing managed bytes.
        GCHandle pinned = GCHandle.Alloc(key, GCHandleType.Pinned);
        try
        {
            using KeychainQuery query = Query(account);
            nint data = query.Own(CFDataCreateWithBytesNoCopy(0, pinned.AddrOfPinnedObject(), key.Length,
                Constant(CoreFoundation, "kCFAllocatorNull")));
            query.Set("kSecValueData", data);
            query.Set("kSecAttrSynchronizable", Constant(CoreFoundation, "kCFBooleanFalse"));
            // The query takes ownership of the access control, so it is released with the
            // dictionary whether or not the add succeeds.
            query.Set("kSecAttrAccessControl", query.Own(control));
            // The query is disposed at the end of this block, before the finally unpins the key,
            // so the CFData never outlives the pinned memory.
            return SecItemAdd(query.Handle, 0);
        }
        finally
        {
            pinned.Free();
        }
    }
    private int AddPlain(string account)
    {
        // One byte and no access control are enough to test admission without any prompt.
        byte[] value = new byte[1];
        GCHandle pinned = GCHandle.Alloc(value, GCHandleType.Pinned);
        try
        {
            using KeychainQuery query = Query(account);
            query.Set("kSecValueData", query.Own(CFDataCreateWithBytesNoCopy(0, pinned.AddrOfPinnedObject(),
                value.Length, Constant(CoreFoundation, "kCFAllocatorNull"))));
            query.Set("kSecAttrSynchronizable", Constant(CoreFoundation, "kCFBooleanFalse"));
            query.Set("kSecAttrAccessible", Constant(SecurityFramework, "kSecAttrAccessibleWhenUnlockedThisDeviceOnly"));
            return SecItemAdd(query.Handle, 0);
        }
        finally
        {
            pinned.Free();
        }
    }
    private int CopyData(string account, string reason, out byte[]? data)
    {
        data = null;
        nint context = NewContext(reason);
        try
        {
            using KeychainQuery query = Query(account);
            query.Set("kSecReturnData", Constant(CoreFoundation, "kCFBooleanTrue"));
            // The context carries the prompt reason set in NewContext, so the dialog shown during
            // the search names what the key is for.
            query.Set("kSecUseAuthenticationContext", context);
            int status = SecItemCopyMatching(query.Handle, out nint result);
            if (status == Succeeded && result != 0)
            {
                try
                {
                    int length = (int)CFDataGetLength(result);
                    data = new byte[length];
                    // The bytes are copied into a managed array before the result is released, so
                    // the array stays valid afterwards.
                    Marshal.Copy(CFDataGetBytePtr(result), data, 0, length);
                }
                finally
                {
                    CFRelease(result);
                }
            }
            return status;
        }
        finally
        {
            Send(context, Sel("release"));
        }
    }
    private void Delete(string? account)
    {
        using KeychainQuery query = Query(account);
        // The status is ignored: a missing item and a failed delete look the same to callers.
        SecItemDelete(query.Handle);
    }
    private KeychainQuery Query(string? account)
    {
        KeychainQuery query = new();
        query.Set("kSecClass", Constant(SecurityFramework, "kSecClassGenericPassword"));
        query.Set("kSecUseDataProtectionKeychain", Constant(CoreFoundation, "kCFBooleanTrue"));
        query.Set("kSecAttrService", query.Own(CFString(_service)));
        // With a null account the query matches every account under the service, which the
        // constructor relies on.
        if (account != null)
        {
            query.Set("kSecAttrAccount", query.Own(CFString(account)));
        }
        return query;
    }
    private static nint NewContext(string? reason)
    {
        // Loading the framework registers LAContext with the runtime, which the class lookup on
        // the next line depends on.
        NativeLibrary.Load(LocalAuthenticationFramework);
        nint context = Send(Send(Class("LAContext"), Sel("alloc")), Sel("init"));
        if (context == 0)
        {
            throw new InvalidOperationException("LocalAuthentication made no context.");
        }
        // The caller must release the returned context; a reason is only set when a prompt may be
        // shown.
        if (reason != null)
        {
            nint text = CFString(reason);
            try
            {
                Send(context, Sel("setLocalizedReason:"), text);
            }
            finally
            {
                // The string created here is released once the setter returns, whether or not it
                // threw.
                CFRelease(text);
            }
        }
        return context;
    }
    private static void ReleaseIfAny(nint value)
    {
        if (value != 0)
        {
            CFRelease(value);
        }
    }
    private static nint Constant(string framework, string name) =>
        Marshal.ReadIntPtr(NativeLibrary.GetExport(NativeLibrary.Load(framework), name));
    private static nint CFString(string text)
    {
        // The trailing zero is added because CFStringCreateWithCString reads a null-terminated C
        // string.
        byte[] utf8 = Encoding.UTF8.GetBytes(text + '\0');
        nint value = CFStringCreateWithCString(0, utf8, Utf8);
        if (value == 0)
        {
            throw new InvalidOperationException("CoreFoundation made no string.");
        }
        return value;
    }
    /// <summary>
    /// The same null-terminated UTF-8 form is used for runtime class and selector names.
    /// </summary>
    private static nint Class(string name) => GetClass(Encoding.UTF8.GetBytes(name + '\0'));
    private static nint Sel(string name) => Selector(Encoding.UTF8.GetBytes(name + '\0'));
    /// <summary>
    /// A CFDictionary under construction: the values it takes by reference are
    /// released when this is disposed, whether or not the search behind it was
    /// made.
    /// </summary>
    private sealed class KeychainQuery : IDisposable
    {
        private readonly List<nint> _owned = [];
        internal KeychainQuery()
        {
            nint callbacks = NativeLibrary.Load(CoreFoundation);
            // The CFType callbacks make the dictionary retain what it is given, so owned values
            // can be released separately without unbalancing counts.
            Handle = CFDictionaryCreateMutable(0, 0,
                NativeLibrary.GetExport(callbacks, "kCFTypeDictionaryKeyCallBacks"),
                NativeLibrary.GetExport(callbacks, "kCFTypeDictionaryValueCallBacks"));
            if (Handle == 0)
            {
                throw new InvalidOperationException("CoreFoundation made no dictionary.");
            }
        }
        internal nint Handle { get; }
        internal void Set(string securityKey, nint value) =>
            CFDictionarySetValue(Handle, Constant(SecurityFramework, securityKey), value);
        /// <summary>
        /// A zero handle throws before anything is recorded, so a failed creation is never released
        /// later.
        /// </summary>
        internal nint Own(nint value)
        {
            if (value == 0)
            {
                throw new InvalidOperationException("CoreFoundation made no value.");
            }
            _owned.Add(value);
            return value;
        }
        /// <summary>
        /// Framework constants passed straight to Set are not owned and are left alone; only the
        /// dictionary and values taken through Own are released.
        /// </summary>
        public void Dispose()
        {
            CFRelease(Handle);
            foreach (nint value in _owned)
            {
                CFRelease(value);
            }
        }
    }
    private const string SecurityFramework = "/System/Library/Frameworks/Security.framework/Security";
    private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
    private const string LocalAuthenticationFramework =
        "/System/Library/Frameworks/LocalAuthentication.framework/LocalAuthentication";
    [DllImport(SecurityFramework)]
    private static extern nint SecAccessControlCreateWithFlags(nint allocator, nint protection,
        nuint flags, out nint error);
    [DllImport(SecurityFramework)]
    private static extern int SecItemAdd(nint attributes, nint result);
    [DllImport(SecurityFramework)]
    private static extern int SecItemCopyMatching(nint query, out nint result);
    [DllImport(SecurityFramework)]
    private static extern int SecItemDelete(nint query);
    [DllImport(CoreFoundation)]
    private static extern nint CFDictionaryCreateMutable(nint allocator, nint capacity,
        nint keyCallBacks, nint valueCallBacks);
    [DllImport(CoreFoundation)]
    private static extern void CFDictionarySetValue(nint dictionary, nint key, nint value);
    [DllImport(CoreFoundation)]
    private static extern nint CFDataCreateWithBytesNoCopy(nint allocator, nint bytes,
        nint length, nint bytesDeallocator);
    [DllImport(CoreFoundation)]
    private static extern nint CFDataGetLength(nint data);
    [DllImport(CoreFoundation)]
    private static extern nint CFDataGetBytePtr(nint data);
    [DllImport(CoreFoundation)]
    private static extern nint CFStringCreateWithCString(nint allocator, byte[] text, uint encoding);
    [DllImport(CoreFoundation)]
    private static extern void CFRelease(nint value);
    private const string ObjC = "/usr/lib/libobjc.A.dylib";
    [DllImport(ObjC, EntryPoint = "objc_getClass")]
    private static extern nint GetClass(byte[] name);
    [DllImport(ObjC, EntryPoint = "sel_registerName")]
    private static extern nint Selector(byte[] name);
    [DllImport(ObjC, EntryPoint = "objc_autoreleasePoolPush")]
    private static extern nint AutoreleasePoolPush();
    [DllImport(ObjC, EntryPoint = "objc_autoreleasePoolPop")]
    private static extern void AutoreleasePoolPop(nint pool);
    /// <summary>
    /// objc_msgSend is declared once per argument shape, each overload fixing how arguments and the
    /// result are passed.
    /// </summary>
    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    private static extern nint Send(nint receiver, nint selector);
    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    private static extern nint Send(nint receiver, nint selector, nint argument);
    /// <summary>
    /// The result comes back as a byte holding the boolean answer; any nonzero value means yes.
    /// </summary>
    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    private static extern byte SendForBool(nint receiver, nint selector, nint policy, nint error);
    private const string ServicePrefix = "com.qualelia.app.quick-unlock.";
    /// <summary>
    /// The account of the throwaway item that only tests whether the keychain
    /// admits this app.
    /// </summary>
    private const string ProbeAccount = "probe";
    /// <summary>
    /// Shown in the prompt while Make reads back a new enrollment, whereas AnswerReason is shown on
    /// later unlocks.
    /// </summary>
    private const string MakeReason = "let Touch ID unlock this vault after a lock";
    private const string AnswerReason = "unlock your vault";
    /// <summary>
    /// The length of generated keys and the only length Read accepts from the keychain.
    /// </summary>
    private const int KeyLength = 32;
    private const nint BiometricsPolicy = 1; // LAPolicyDeviceOwnerAuthenticationWithBiometrics
    /// <summary>
    /// Passed as the access control flags when Add creates the protected item.
    /// </summary>
    private const nuint BiometryCurrentSet = 8;
    /// <summary>
    /// The encoding argument given with the null-terminated bytes in CFString.
    /// </summary>
    private const uint Utf8 = 0x08000100;
}
