/*
 * Points KeePassLib's native Argon2 imports at a library chosen here, and hands that library back
 * only after it gives the expected hash. Register installs two resolvers: one for KeePassLib's
 * imports, which loads a candidate and passes it to Bind, and one for this assembly's own
 * argon2_hash import, which answers with the handle stored in _checking. Bind confirms the export
 * exists and runs one fixed hash through it. On a match it records the library for Bound.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace Qualelia.Core.Internal;

// Resolves KeePassLib's native Argon2 imports to the bundled library (or the named platform library) and
// accepts a candidate only when its argon2_hash export gives the expected answer for a fixed input.
internal static class NativeArgon2
{
    private const string _export = "argon2_hash";
    private const string _checked = "qualelia-argon2-check";

    // The candidate handle that this assembly's own import resolves to while it is being checked.
    private static IntPtr _checking;
    /// <summary>
    /// Holds the name or path of the accepted library. It is written with Volatile so that threads
    /// reading Bound see the stored value.
    /// </summary>
    private static string? _bound;

    // Direct cdecl binding of argon2_hash, used only to check a candidate library.
    [DllImport(_checked, EntryPoint = _export, ExactSpelling = true)]
    private static extern int Argon2Hash(
        uint passes, uint memoryKib, uint lanes,
        byte[] password, nuint passwordLength,
        byte[] salt, nuint saltLength,
        byte[] hash, nuint hashLength,
        nint encoded, nuint encodedLength,
        int type, uint version);

    // File name of the library shipped beside the executable on this platform; null where none is bundled.
    internal static string? BundledFileName =>
        OperatingSystem.IsWindows() ? "argon2.dll" :
        OperatingSystem.IsMacOS() ? "libargon2.1.dylib" :
        null;

    // The library that was loaded and passed the answer check, if any.
    internal static string? Bound => Volatile.Read(ref _bound);

    internal static void Register(Assembly keePassLib)
    {
        // Both resolvers must be in place before any KeePassLib import is resolved, because
        // checking a candidate calls Argon2Hash, whose import is resolved by ResolveChecked. The
        // runtime accepts only one resolver per assembly.
        NativeLibrary.SetDllImportResolver(keePassLib, Resolve);
        NativeLibrary.SetDllImportResolver(typeof(NativeArgon2).Assembly, ResolveChecked);
    }

    /// <summary>
    /// Returning IntPtr.Zero for any other name leaves that import to the runtime's default
    /// loading.
    /// </summary>
    private static IntPtr ResolveChecked(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) =>
        string.Equals(libraryName, _checked, StringComparison.Ordinal) ? _checking : IntPtr.Zero;

    private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        // Only the listed KeePassLib import names are handled here; any other name goes to default
        // loading.
        if (!_imports.Contains(libraryName, StringComparer.Ordinal))
            return IntPtr.Zero;

        var bundled = BundledFileName;
        var path = bundled is null ? null : Path.Combine(AppContext.BaseDirectory, bundled);
        // Where a bundled file name exists, only the file beside the executable is tried.
        // Otherwise the import name is loaded through the runtime's usual search with the given
        // search path.
        if (path is not null)
            return NativeLibrary.TryLoad(path, out var bundledHandle) ? Bind(bundledHandle, path) : IntPtr.Zero;

        return NativeLibrary.TryLoad(libraryName, assembly, searchPath, out var handle)
            ? Bind(handle, libraryName)
            : IntPtr.Zero;
    }

    private static IntPtr Bind(IntPtr handle, string library)
    {
        // A handle without the argon2_hash export is freed and refused before any call is made.
        if (!NativeLibrary.TryGetExport(handle, _export, out _))
        {
            NativeLibrary.Free(handle);
            return IntPtr.Zero;
        }

        if (!GivesUpstreamsAnswer(handle))
            return IntPtr.Zero;

        Volatile.Write(ref _bound, library);

        return handle;
    }

    // One Argon2id v1.3 hash of "password" with salt "somesalt", 256 KiB, one lane, two passes and a
    // 32-byte output, compared byte for byte against the expected answer.
    private static bool GivesUpstreamsAnswer(IntPtr handle)
    {
        // Stored before the call so that ResolveChecked can hand this handle to the Argon2Hash
        // import.
        _checking = handle;
        var got = new byte[_answer.Length];
        try
        {
            // A zero return means success in the Argon2 library. Both that and an exact match of
            // every output byte are required.
            return Argon2Hash(
                2, 256, 1,
                "password"u8.ToArray(), 8,
                "somesalt"u8.ToArray(), 8,
                got, (nuint)got.Length,
                IntPtr.Zero, 0,
                2, 19) == 0
                && got.AsSpan().SequenceEqual(_answer);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            // The candidate could not be called: reject it.
            return false;
        }
    }

    private static readonly byte[] _answer = Convert.FromHexString("9dfeb910e80bad0311fee20f9c0e2b12c17987b4cac90c2ef54d5b3021c68bfe");

    // KeePassLib's native library import names that this resolver handles.
    private static readonly string[] _imports = ["KeePassLibN.x64.dll", "KeePassLibN.a64.dll", "libargon2.so.0", "libargon2.so.1"];
}
