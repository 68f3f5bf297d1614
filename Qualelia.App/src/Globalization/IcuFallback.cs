/*
 * Checks at startup on Linux whether a system ICU can be loaded, and if not, turns on the
 * runtime's invariant globalization switch through AppContext. IcuLoads probes the major versions
 * from 255 down to 50, building each library file name from its digits. A version counts only when
 * both the common and the internationalization library load. Apply sets the switch only when the
 * probe fails; on other systems nothing is changed.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Qualelia.App.Globalization;

/// <summary>
/// On Linux the runtime needs a system ICU. Where none can be loaded, the process is switched to
/// invariant globalization so that it does not fail at startup.
/// </summary>
internal static class IcuFallback
{
    /// <summary>The runtime switch that selects invariant globalization.</summary>
    internal const string InvariantSwitch = "System.Globalization.Invariant";

    private const int _oldestIcu = 50;
    private const int _newestIcu = 255;

    /// <summary>Opts into the ICU-free globalization path only where ICU cannot be loaded.</summary>
    internal static void Apply()
    {
        // The && skips the probe on every other system. Where ICU loads, the switch is left as it
        // was.
        if (OperatingSystem.IsLinux() && !IcuLoads())
        {
            AppContext.SetSwitch(InvariantSwitch, true);
        }
    }

    /// <summary>
    /// Whether ICU's common and internationalization libraries of one major version, from the
    /// newest probed to the oldest, can both be loaded.
    /// </summary>
    internal static bool IcuLoads()
    {
        // Versions from 100 up have three digits, the rest two. The inline arrays keep the digits
        // off the heap.
        for (int version = _newestIcu; version >= _oldestIcu; version--)
        {
            string major;
            // For example, 123 becomes '1', '2', '3' and 73 becomes '7', '3', so the names tried
            // are libicuuc.so.123 and libicuuc.so.73.
            if (version >= 100)
            {
                InlineArray3<char> digits = default;
                digits[0] = Digit(version / 100);
                digits[1] = Digit(version / 10 % 10);
                digits[2] = Digit(version % 10);
                major = new string(digits);
            }
            else
            {
                InlineArray2<char> digits = default;
                digits[0] = Digit(version / 10);
                digits[1] = Digit(version % 10);
                major = new string(digits);
            }
            // Both libraries must share one major version. Because of the &&, the
            // internationalization library is tried only after the common one has loaded.
            if (NativeLibrary.TryLoad("libicuuc.so." + major, out IntPtr common) &&
                NativeLibrary.TryLoad("libicui18n.so." + major, out IntPtr internationalization))
            {
                // Only the answer is wanted, so both handles are freed, the dependent library
                // first.
                NativeLibrary.Free(internationalization);
                NativeLibrary.Free(common);
                return true;
            }
        }
        // No version in the range loaded both libraries.
        return false;
    }

    /// <summary>A decimal digit, as its character.</summary>
    private static char Digit(int value) => (char)('0' + value);
}
