/*
 * Drives NSApplication through the Objective-C runtime, looking up the shared application and
 * sending it a message by selector on every call. Show switches the activation policy between
 * regular, which has a Dock icon, and accessory, which has none, and activates the app when
 * showing it. Hide, HideOthers and ShowAll each send a single selector through Tell.
 */
using System.Runtime.InteropServices;

namespace Qualelia.App;

/// <summary>
/// The macOS Dock icon, moved with the window, so the app switcher cannot bring the
/// window back while it is hidden.
/// </summary>
internal static class MacDock
{
    private const string _objc = "/usr/lib/libobjc.A.dylib";
    /// <summary>
    /// AppKit's activation policy values: 0 is regular and 1 is accessory.
    /// </summary>
    private const nint _regular = 0;
    private const nint _accessory = 1;

    [DllImport(_objc, EntryPoint = "objc_getClass")]
    private static extern nint GetClass(byte[] name);

    [DllImport(_objc, EntryPoint = "sel_registerName")]
    private static extern nint Selector(byte[] name);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    private static extern nint Send(nint receiver, nint selector);

    /// <summary>
    /// This binding passes one pointer-sized argument, used here for the policy and for BOOL flags,
    /// and reads the result as a byte.
    /// </summary>
    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    private static extern byte Send(nint receiver, nint selector, nint argument);

    /// <summary>Put the icon back in the Dock and bring the app forward, or take it out again.</summary>
    /// <param name="shown">True to show the window and its Dock icon.</param>
    internal static void Show(bool shown)
    {
        // Each name ends in an explicit NUL because the runtime reads C strings and the byte array
        // is passed as a raw buffer.
        nint application = Send(GetClass("NSApplication\0"u8.ToArray()), Selector("sharedApplication\0"u8.ToArray()));
        // Zero means there is no shared application, and nothing is sent.
        if (application == nint.Zero)
        {
            return;
        }
        Send(application, Selector("setActivationPolicy:\0"u8.ToArray()), shown ? _regular : _accessory);
        if (shown)
        {
            // Passing 1 as YES brings the app forward even while another app is active.
            Send(application, Selector("activateIgnoringOtherApps:\0"u8.ToArray()), 1);
        }
    }

    /// <summary>Hides QualeLia itself.</summary>
    internal static void Hide() => Tell("hide:\0"u8.ToArray());

    /// <summary>Hides every other application.</summary>
    internal static void HideOthers() => Tell("hideOtherApplications:\0"u8.ToArray());

    /// <summary>Shows every hidden application again.</summary>
    internal static void ShowAll() => Tell("unhideAllApplications:\0"u8.ToArray());

    private static void Tell(byte[] selector)
    {
        nint application = Send(GetClass("NSApplication\0"u8.ToArray()), Selector("sharedApplication\0"u8.ToArray()));
        // The sender argument is passed as 0 (nil), and both the result and the comparison are
        // discarded; the && only skips the send when no application was found.
        _ = application != nint.Zero && Send(application, Selector(selector), 0) != 0;
    }
}
