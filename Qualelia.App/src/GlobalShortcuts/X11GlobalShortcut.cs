/*
 * Claims one key chord system-wide on the session's X11 display and raises Pressed on the UI
 * thread each time it is struck. Open connects to the display and makes a wake pipe. The
 * constructor then starts a background reader thread, which makes every later Xlib call on the
 * connection. TryRegister and Unregister wrap their Xlib work in a delegate and pass it through
 * OnReader into the single _asked slot. OnReader writes a byte to the pipe and waits up to two
 * seconds on a semaphore for the reader's answer. The reader polls the X connection and the pipe
 * together, runs any waiting request, and turns key-press events into Pressed. Dispose comes last:
 * it releases the grabs, stops the reader, then closes the pipe and the display.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Avalonia.Threading;

namespace Qualelia.App.GlobalShortcuts;

/// <summary>
/// A global shortcut on an X11 display, claimed with a passive key grab on the root window.
/// <para>
/// A grab covers one key code and one modifier set, so the chord is grabbed under every combination
/// of Caps Lock and Num Lock. Otherwise either lock would disarm it.</para>
/// <para>
/// Xlib is driven from a single reader thread. That thread polls the display's connection and a wake
/// pipe, and other threads hand their requests to it.</para>
/// </summary>
[SupportedOSPlatform("linux")]
internal sealed class X11GlobalShortcut : IGlobalShortcut
{
    // A client grabs keys on the display the session already has, so nothing is missing.
    public string? Unavailable => null;

    /// <summary>
    /// The X11 client this shortcut registers with: its display, the root window the grabs hang
    /// off, and a pipe that wakes the thread the client must be driven from.
    /// </summary>
    private X11GlobalShortcut(nint display, int[] wake)
    {
        _display = display;
        _wake = wake;
        _root = XDefaultRootWindow(display);
        // The delegate is held in a field because TryRegister hands Xlib a function pointer made
        // from it, and that pointer is only valid while the delegate stays reachable.
        _onError = OnError;
        // A background thread does not keep the process alive if Dispose is never called. It is
        // started last, once every field Read uses has been set.
        _reader = new Thread(Read) { IsBackground = true, Name = "qualelia shortcut" };
        _reader.Start();
    }

    /// <summary>A shortcut over the session's X11 display, or an unregistered one where there is none.</summary>
    internal static IGlobalShortcut Open()
    {
        nint display;
        try
        {
            // A zero name makes Xlib choose the display from the DISPLAY environment variable; a
            // zero result means no display could be opened.
            display = XOpenDisplay(nint.Zero);
        }
        catch (DllNotFoundException)
        {
            return new NoGlobalShortcut("qualelia found no X11 display to register a shortcut with, so it has none on this desktop.");
        }
        if (display == nint.Zero)
        {
            return new NoGlobalShortcut("qualelia found no X11 display to register a shortcut with, so it has none on this desktop.");
        }

        int[] wake = new int[2];
        // The reader polls read end [0], and Wake writes to end [1]. If the pipe cannot be made,
        // the display just opened is closed before falling back.
        if (Pipe(wake) != 0)
        {
            XCloseDisplay(display);
            return new NoGlobalShortcut("qualelia found no X11 display to register a shortcut with, so it has none on this desktop.");
        }
        return new X11GlobalShortcut(display, wake);
    }

    /// <summary>
    /// Raised through the UI dispatcher, never on the reader thread.
    /// </summary>
    public event EventHandler? Pressed;

    /// <summary>Claims the key under every lock state, and collects the faults the server reported.</summary>
    public bool TryRegister(GlobalChord chord)
    {
        ArgumentNullException.ThrowIfNull(chord);
        // The grab call does not report a grab the server refuses. The request carries no reply, and
        // the fault arrives later. So the whole set is grabbed and synced with an error handler
        // installed, and the faults that came with it are collected before the result is read.
        return OnReader(() =>
        {
            // Any earlier chord is released first, so registering again replaces the grabs instead
            // of adding to them, and a failed registration leaves none behind.
            Ungrab();
            // Only K is mapped to its own keysym; every other ChordKey is grabbed as Space. A key
            // code of 0 means the current keyboard map has no key for the keysym, so nothing is
            // grabbed.
            byte keyCode = XKeysymToKeycode(_display, chord.Key == ChordKey.K ? _keysymK : _keysymSpace);
            if (keyCode == 0)
            {
                return false;
            }
            // For example, Control with Alt gives 4 | 8 = 12. With the lock states that becomes
            // grabs under 12, 14, 28 and 30.
            uint modifiers = Modifiers(chord.Modifiers);

            // The handler is installed only around these grabs and put back at the next step, so
            // the process's earlier handler still receives every other error.
            nint previous = XSetErrorHandler(Marshal.GetFunctionPointerForDelegate(_onError));
            // Reset before grabbing, so a refusal from an earlier attempt does not fail this one.
            _refused = false;
            foreach (uint lockState in _lockStates)
            {
                XGrabKey(_display, keyCode, modifiers | lockState, _root, 0, _grabModeAsync, _grabModeAsync);
            }
            // With discard 0, XSync returns only after the server has handled every grab request,
            // so any BadAccess has already passed through OnError when _refused is read.
            XSync(_display, 0);
            XSetErrorHandler(previous);

            // Recorded before the refusal check because some of the four lock-state grabs may have
            // been granted, and the Ungrab below must release those.
            _grabbed = (keyCode, modifiers);
            if (_refused)
            {
                Ungrab();
                return false;
            }
            return true;
        });
    }

    /// <summary>Releases every grab this shortcut holds, so that no other application loses a key.</summary>
    public void Unregister()
    {
        // The answer is ignored. If the reader does not reply within the bound, the grabs are left
        // as they were.
        OnReader(() =>
        {
            Ungrab();
            return true;
        });
    }

    public void Dispose()
    {
        // A second Dispose returns at once.
        if (_stopping)
        {
            return;
        }

        // This runs before _stopping is set, because OnReader answers false to every request once
        // it is set.
        Unregister();
        _stopping = true;
        // The byte makes poll return, so the reader's loop sees _stopping and ends.
        Wake();
        // Waits at most _answerBound; the pipe and the display are then closed whether or not the
        // thread has ended.
        _reader.Join(_answerBound);
        Close(_wake[0]);
        Close(_wake[1]);
        XCloseDisplay(_display);
        _answered.Dispose();
    }

    /// <summary>Releases the grabs this shortcut holds, under every lock state.</summary>
    private void Ungrab()
    {
        // With nothing grabbed this does nothing, so it is harmless before any registration or
        // after a failed one. It is only called from delegates run on the reader thread.
        if (_grabbed is { } grab)
        {
            foreach (uint lockState in _lockStates)
            {
                XUngrabKey(_display, grab.KeyCode, grab.Modifiers | lockState, _root);
            }
            // Syncing makes the server carry out the ungrabs before the caller goes on, for
            // example before new grabs are made.
            XSync(_display, 0);
            _grabbed = null;
        }
    }

    /// <summary>Records that a grab was refused because another client already holds the key.</summary>
    private int OnError(nint display, nint error)
    {
        // Errors on other connections, and every error code other than BadAccess, are left out.
        // Only a key another client already holds marks the grab as refused.
        if (display == _display && Marshal.ReadByte(error, ErrorCodeOffset) == _badAccess)
        {
            _refused = true;
        }
        return 0;
    }

    /// <summary>The offset of the error code within an XErrorEvent, which depends on the pointer size.</summary>
    private static int ErrorCodeOffset => nint.Size == 8 ? 32 : 16;

    /// <summary>
    /// Carries a request out on the thread that owns the display, and answers with what it returned.
    /// The request gives up and answers false if the thread does not reply in time.
    /// </summary>
    private bool OnReader(Func<bool> act)
    {
        // After Dispose begins, every request answers false without waking the reader.
        if (_stopping)
        {
            return false;
        }
        // The lock lets only one caller at a time own _asked and the semaphore.
        lock (_gate)
        {
            // A request whose caller gave up leaves its answer behind. That answer must not be
            // mistaken for this one's.
            while (_answered.Wait(0))
            {
            }
            // The request is placed before the wake, so the reader finds it when poll returns.
            _asked = act;
            Wake();
            // A timeout answers false without reading _answer, and the answer the reader later
            // leaves behind is drained by the next caller.
            return _answered.Wait(_answerBound) && _answer;
        }
    }

    /// <summary>Wakes the thread the client is driven from, so it answers a request or stops.</summary>
    private void Wake()
    {
        // One byte is enough. The reader drains up to 64 bytes at a time, so several wakes before
        // it runs collapse into one pass.
        WriteTo(_wake[1], new byte[] { 1 }, 1);
    }

    /// <summary>
    /// Reads the display's events until the shortcut stops, and raises <see cref="Pressed"/> on the
    /// UI thread for each key press the grab delivers.
    /// </summary>
    private void Read()
    {
        // Index 0 is the X connection and index 1 the wake pipe; the loop tests index 1 to tell a
        // request from display traffic.
        PollFd[] descriptors =
        {
            new(XConnectionNumber(_display), _pollIn, 0),
            new(_wake[0], _pollIn, 0)
        };
        byte[] drained = new byte[64];
        // One unmanaged buffer is reused for every event and freed when the loop ends.
        nint eventBuffer = Marshal.AllocHGlobal(_eventBytes);
        try
        {
            while (!_stopping)
            {
                descriptors[0].Returned = 0;
                descriptors[1].Returned = 0;
                // A timeout of -1 blocks until the display or the pipe has data. A failed poll is
                // retried.
                if (Poll(descriptors, 2, -1) < 0)
                {
                    continue;
                }

                if (descriptors[1].Returned != 0)
                {
                    ReadFrom(_wake[0], drained, drained.Length);
                    // Taking the request with Interlocked.Exchange empties the slot, so no request
                    // runs twice.
                    Func<bool>? requested = Interlocked.Exchange(ref _asked, null);
                    if (requested != null)
                    {
                        // _answer is written before Release, so a caller woken by the semaphore
                        // reads this request's result.
                        _answer = requested();
                        _answered.Release();
                    }
                }

                // Xlib may already hold events it read from the connection, which poll does not
                // see, so every pending event is drained.
                while (!_stopping && XPending(_display) > 0)
                {
                    XNextEvent(_display, eventBuffer);
                    // An XEvent begins with its int type. Only key presses are passed on; releases
                    // and every other event are read and dropped.
                    if (Marshal.ReadInt32(eventBuffer) == _keyPress)
                    {
                        // Posting lets the reader return to polling at once instead of waiting on
                        // Pressed's handlers.
                        Dispatcher.UIThread.Post(() => Pressed?.Invoke(this, EventArgs.Empty));
                    }
                }
            }
        }
        finally
        {
            Marshal.FreeHGlobal(eventBuffer);
        }
    }

    /// <summary>The X modifier mask for a chord's modifiers.</summary>
    private static uint Modifiers(ChordModifiers modifiers) =>
        (modifiers.HasFlag(ChordModifiers.Shift) ? _shiftMask : 0) |
        (modifiers.HasFlag(ChordModifiers.Control) ? _controlMask : 0) |
        (modifiers.HasFlag(ChordModifiers.Alt) ? _mod1Mask : 0);

    // ---- Xlib and libc ----

    private const string _x11 = "libX11.so.6";

    /// <summary>XEvent.type when a key is pressed.</summary>
    private const int _keyPress = 2;

    /// <summary>BadAccess: the key is already grabbed by another client.</summary>
    private const int _badAccess = 10;

    /// <summary>ShiftMask.</summary>
    private const uint _shiftMask = 1 << 0;

    /// <summary>LockMask: Caps Lock.</summary>
    private const uint _lockMask = 1 << 1;

    /// <summary>ControlMask.</summary>
    private const uint _controlMask = 1 << 2;

    /// <summary>Mod1Mask: Alt.</summary>
    private const uint _mod1Mask = 1 << 3;

    /// <summary>Mod2Mask: Num Lock.</summary>
    private const uint _mod2Mask = 1 << 4;

    /// <summary>GrabModeAsync: the display's events go on, where a synchronous grab would freeze them.</summary>
    private const int _grabModeAsync = 1;

    /// <summary>
    /// Every lock state a grab is claimed under. A grab is per modifier set, so without these a
    /// press made with Caps or Num Lock on would pass the shortcut by.
    /// </summary>
    private static readonly uint[] _lockStates = [0, _lockMask, _mod2Mask, _lockMask | _mod2Mask];

    /// <summary>K.</summary>
    private const ulong _keysymK = 0x6B;

    /// <summary>Space.</summary>
    private const ulong _keysymSpace = 0x20;

    /// <summary>POLLIN, for <c>poll</c>.</summary>
    private const short _pollIn = 1;

    /// <summary>XEvent's size on 64-bit platforms, the buffer each event is read into.</summary>
    private const int _eventBytes = 192;

    /// <summary>How long a request waits for the thread it answers on before it lets go.</summary>
    private static readonly TimeSpan _answerBound = TimeSpan.FromSeconds(2);

    private readonly nint _display;
    private readonly nint _root;
    private readonly int[] _wake;
    private readonly Thread _reader;
    private readonly ErrorHandler _onError;
    private readonly Lock _gate = new();
    private readonly SemaphoreSlim _answered = new(0);
    /// <summary>
    /// The single slot a request waits in until the reader takes it.
    /// </summary>
    private Func<bool>? _asked;
    /// <summary>
    /// Written by the reader; read by the caller only after the semaphore has been released.
    /// </summary>
    private bool _answer;
    /// <summary>
    /// Set by OnError during the sync in TryRegister.
    /// </summary>
    private bool _refused;
    /// <summary>
    /// The key code and base modifier mask of the current grab, or null when none. Lock bits are
    /// not stored, because every grab is rebuilt by OR-ing each lock state in.
    /// </summary>
    private (uint KeyCode, uint Modifiers)? _grabbed;
    /// <summary>
    /// Volatile, because Dispose writes it on one thread while the reader's loop reads it on
    /// another.
    /// </summary>
    private volatile bool _stopping;

    [DllImport(_x11)]
    private static extern nint XOpenDisplay(nint name);

    [DllImport(_x11)]
    private static extern int XCloseDisplay(nint display);

    [DllImport(_x11)]
    private static extern nint XDefaultRootWindow(nint display);

    [DllImport(_x11)]
    private static extern int XConnectionNumber(nint display);

    [DllImport(_x11)]
    private static extern byte XKeysymToKeycode(nint display, ulong keysym);

    [DllImport(_x11)]
    private static extern int XGrabKey(nint display, uint keyCode, uint modifiers, nint window, int ownerEvents, int pointerMode, int keyboardMode);

    [DllImport(_x11)]
    private static extern int XUngrabKey(nint display, uint keyCode, uint modifiers, nint window);

    [DllImport(_x11)]
    private static extern int XSync(nint display, int discard);

    [DllImport(_x11)]
    private static extern int XPending(nint display);

    [DllImport(_x11)]
    private static extern int XNextEvent(nint display, nint eventReturn);

    /// <summary>
    /// Returns the handler that was installed before, which TryRegister puts back.
    /// </summary>
    [DllImport(_x11)]
    private static extern nint XSetErrorHandler(nint handler);

    /// <summary>
    /// Fills a two-element array with the read end at [0] and the write end at [1], and returns 0
    /// on success.
    /// </summary>
    [DllImport("libc", EntryPoint = "pipe", SetLastError = true)]
    private static extern int Pipe(int[] descriptors);

    /// <summary>
    /// [In, Out] copies the array back, so each entry's Returned holds the events poll reported.
    /// </summary>
    [DllImport("libc", EntryPoint = "poll", SetLastError = true)]
    private static extern int Poll([In, Out] PollFd[] descriptors, ulong count, int timeout);

    [DllImport("libc", EntryPoint = "read", SetLastError = true)]
    private static extern nint ReadFrom(int descriptor, byte[] buffer, nint count);

    [DllImport("libc", EntryPoint = "write", SetLastError = true)]
    private static extern nint WriteTo(int descriptor, byte[] buffer, nint count);

    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    private static extern int Close(int descriptor);

    /// <summary>Receives an X protocol error.</summary>
    private delegate int ErrorHandler(nint display, nint error);

    /// <summary>A <c>struct pollfd</c>.</summary>
    private struct PollFd(int descriptor, short events, short returned)
    {
        /// <summary>
        /// The fields follow struct pollfd's order and sizes (int fd, short events, short revents),
        /// which poll reads directly.
        /// </summary>
        public int Descriptor = descriptor;

        public short Events = events;

        public short Returned = returned;
    }
}
