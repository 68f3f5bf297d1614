/*
 * Drives the macOS notification centre straight through the Objective-C runtime. Messages go out
 * through typed objc_msgSend overloads, and completion handlers are hand-built global blocks whose
 * invoke pointers are managed delegates. PrepareOnce must run before any post or read: it installs
 * a delegate object made at runtime and registers one category per notice kind. A post reads the
 * settings, stores its press action under a fresh identifier, then adds a request. Framework
 * callbacks complete the oldest waiting task, and the delegate runs the stored action when the
 * user acts on a notice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Qualelia.App.Notifications;

[System.Runtime.Versioning.SupportedOSPlatform("macos")]
internal sealed class MacNotifications : ISystemNotifications
{
    const string _objc = "/usr/lib/libobjc.A.dylib";
    const string _framework = "/System/Library/Frameworks/UserNotifications.framework/UserNotifications";
    /// <summary>
    /// _alert and _foreground have the same value, 4, but go to different calls: the first is an
    /// authorization option and the second an action option.
    /// </summary>
    const nuint _alert = 1 << 2;
    const nuint _foreground = 1 << 2, _presentAsBanner = 1 << 4, _presentInList = 1 << 3;
    const nuint _interruptionActive = 1, _interruptionTimeSensitive = 2;
    const string _actionId = "press";
    /// <summary>
    /// GlobalBlock writes this into each hand-built block's flags word, marking it as the kind of
    /// block that lives for the whole process.
    /// </summary>
    const int _blockIsGlobal = 1 << 28;
    /// <summary>
    /// Permission compares the settings properties against these values, and any authorization
    /// above _authorizationDenied counts as allowed.
    /// </summary>
    const nint _authorizationNotDetermined = 0, _authorizationDenied = 1, _settingEnabled = 2, _alertStyleNone = 0;

    /// <summary>
    /// These are the selectors the code sends to the centre; Composed reports any that the running
    /// system's class does not answer.
    /// </summary>
    static readonly string[] _centerSelectors =
    {
        "setDelegate:", "setNotificationCategories:", "requestAuthorizationWithOptions:completionHandler:",
        "getNotificationSettingsWithCompletionHandler:", "addNotificationRequest:withCompletionHandler:",
        "removeAllDeliveredNotifications", "removeDeliveredNotificationsWithIdentifiers:",
        "removePendingNotificationRequestsWithIdentifiers:"
    };
    /// <summary>
    /// These are the settings properties OnSettings reads, and Composed checks them the same way.
    /// </summary>
    static readonly string[] _settingsSelectors = { "authorizationStatus", "alertSetting", "alertStyle" };

    [DllImport(_objc, EntryPoint = "objc_getClass")]
    static extern nint GetClass(byte[] name);

    [DllImport(_objc, EntryPoint = "sel_registerName")]
    static extern nint Selector(byte[] name);

    [DllImport(_objc, EntryPoint = "objc_allocateClassPair")]
    static extern nint AllocateClass(nint superclass, byte[] name, nuint extraBytes);

    [DllImport(_objc, EntryPoint = "objc_registerClassPair")]
    static extern void RegisterClass(nint made);

    [DllImport(_objc, EntryPoint = "class_addMethod")]
    static extern byte AddMethod(nint made, nint selector, nint implementation, byte[] types);

    [DllImport(_objc, EntryPoint = "objc_autoreleasePoolPush")]
    static extern nint PoolPush();

    [DllImport(_objc, EntryPoint = "objc_autoreleasePoolPop")]
    static extern void PoolPop(nint pool);

    // One arm of objc_msgSend per shape it is asked for; there is no generic way to say it
    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector);

    /// <summary>
    /// This overload serves selectors that return a BOOL, which comes back as one byte, with zero
    /// meaning no.
    /// </summary>
    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern byte SendForByte(nint receiver, nint selector, nint argument);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, nint argument);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, nuint argument);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, byte[] argument);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, nuint first, nint second);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, nint first, nint second);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, nint first, nint second, nint third);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, nint first, nint second, nuint third);

    [DllImport(_objc, EntryPoint = "objc_msgSend")]
    static extern nint Send(nint receiver, nint selector, nint first, nint second, nint third, nuint fourth);

    // A block is a struct the framework reads through its pointer: isa, flags, an invoke pointer, a descriptor
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void Authorized(nint block, byte granted, nint error);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void SettingsRead(nint block, nint settings);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void Added(nint block, nint error);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void DelegateMethod(nint self, nint selector, nint center, nint argument, nint completion);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void Completed(nint block);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void PresentCompleted(nint block, nuint options);

    /// <summary>
    /// Static fields keep these delegates reachable for the whole process, because native code goes
    /// on calling the function pointers made from them.
    /// </summary>
    static readonly Authorized _onAuthorized = OnAuthorized;
    static readonly SettingsRead _onSettings = OnSettings;
    static readonly Added _onAdded = OnAdded;
    static readonly DelegateMethod _onResponse = OnResponse;
    static readonly DelegateMethod _onPresent = OnPresent;

    // Asynchronous callbacks arrive one at a time and in order, so FIFOs name the answer to each ask
    static readonly ConcurrentQueue<TaskCompletionSource<Permission>> _reading = new();
    /// <summary>
    /// AddAsync enqueues its source before sending, so when OnAdded fires, the oldest source is the
    /// one it answers.
    /// </summary>
    static readonly ConcurrentQueue<TaskCompletionSource<bool>> _adding = new();
    /// <summary>
    /// An identifier missing from this map, because it was withdrawn or never stored, makes a press
    /// do nothing.
    /// </summary>
    static readonly ConcurrentDictionary<string, Action> _live = new(StringComparer.Ordinal);

    readonly record struct Permission(nint Authorization, nint AlertSetting, nint AlertStyle)
    {
        /// <summary>
        /// Alerts show only when authorization is past not-asked and denied, the alert setting is
        /// enabled, and the style is not none. For example, authorization 0 gives false, and
        /// PostAsync then returns null without posting.
        /// </summary>
        internal bool ShowsAlerts => Authorization > _authorizationDenied && AlertSetting == _settingEnabled
            && (nuint)AlertStyle > (nuint)_alertStyleNone;
    }

    /// <summary>
    /// Successful posts get this handle, which keeps only the identifier, so it can withdraw the
    /// notice from any thread.
    /// </summary>
    sealed class Posted(string id) : IPostedNotice
    {
        public void Remove()
        {
            // The identifier leaves the map first, so a press arriving while the notice is being
            // withdrawn finds no action to run.
            _live.TryRemove(id, out _);

            // The array and string are autoreleased objects, so a pool around these sends frees
            // them before the method returns.
            var pool = PoolPush();

            var identifiers = Send(Class("NSArray"), Sel("arrayWithObject:"), String(id));

            Send(Center(), Sel("removeDeliveredNotificationsWithIdentifiers:"), identifiers);
            // Both lists are cleared because the request may still be pending or may already have
            // been delivered.
            Send(Center(), Sel("removePendingNotificationRequestsWithIdentifiers:"), identifiers);

            PoolPop(pool);
        }
    }

    /// <summary>
    /// Each Lazy builds its native object once per process, which also registers the delegate class
    /// name only once.
    /// </summary>
    static readonly Lazy<nint> _delegate = new(MakeDelegate);
    static readonly Lazy<nint> _authorizedBlock = new(AuthorizedBlock);
    static readonly Lazy<nint> _settingsBlock = new(SettingsBlock);
    static readonly Lazy<nint> _addedBlock = new(AddedBlock);
    /// <summary>
    /// The lock guards _prepared, which every instance shares, just as they share the map and
    /// queues.
    /// </summary>
    static readonly Lock _preparing = new();
    static bool _prepared;

    /// <summary>
    /// The check needs a main bundle that has an identifier and a path ending in .app; a bare
    /// executable fails it.
    /// </summary>
    internal static bool InBundle()
    {
        var bundle = Send(Class("NSBundle"), Sel("mainBundle"));

        return bundle != 0 && Send(bundle, Sel("bundleIdentifier")) != 0
            && Read(Send(bundle, Sel("bundlePath"))).EndsWith(".app", StringComparison.Ordinal);
    }

    /// <summary>
    /// Preparing first means the read goes to a centre that already has its delegate. Authorization
    /// values other than the two named ones all read as allowed.
    /// </summary>
    internal static async Task<string> ReadPermissionAsync()
    {
        PrepareOnce();

        var permission = await ReadSettingsAsync().ConfigureAwait(false);

        return permission.Authorization switch
        {
            _authorizationNotDetermined => "not asked",
            _authorizationDenied => "denied",
            _ => "allowed"
        };
    }

    // Posts a notice without reading the permission first, and withdraws it again when it was accepted
    internal static async Task<bool> AddWithoutPermissionAsync()
    {
        // No press action is stored for this identifier, so pressing the notice before it is
        // withdrawn runs nothing.
        var id = Guid.NewGuid().ToString("N");
        var added = await AddAsync(SystemNotice.RequestWaiting, id).ConfigureAwait(false);

        // Only an accepted notice was shown and needs withdrawing; a refused add leaves nothing to
        // remove.
        if (added)
        {
            new Posted(id).Remove();
        }

        return added;
    }

    /// <summary>
    /// The method returns null when the settings say alerts will not show, or when the framework
    /// reports an error adding the request.
    /// </summary>
    public async Task<IPostedNotice?> PostAsync(SystemNotice notice, Action pressed)
    {
        ArgumentNullException.ThrowIfNull(notice);

        PrepareOnce();

        var permission = await ReadSettingsAsync().ConfigureAwait(false);

        if (!permission.ShowsAlerts)
        {
            return null;
        }

        var id = Guid.NewGuid().ToString("N");

        // The action is stored before the request is added, so a press arriving as soon as the
        // notice shows already finds it.
        _live[id] = pressed;

        if (!await AddAsync(notice, id).ConfigureAwait(false))
        {
            _live.TryRemove(id, out _);

            return null;
        }

        return new Posted(id);
    }

    /// <summary>
    /// The request is fire and forget: OnAuthorized receives the answer and ignores it, so callers
    /// learn the outcome from a later settings read.
    /// </summary>
    public void AskPermission()
    {
        PrepareOnce();

        InPool(() =>
        {
            Send(Center(), Sel("requestAuthorizationWithOptions:completionHandler:"), _alert,
                _authorizedBlock.Value);
        });
    }

    /// <summary>
    /// Because the map, queues and centre are static, disposing one instance ends press handling
    /// and delegate callbacks for every instance.
    /// </summary>
    public void Dispose()
    {
        _live.Clear();

        using (_preparing.EnterScope())
        {
            if (_prepared)
            {
                var pool = PoolPush();

                Send(Center(), Sel("removeAllDeliveredNotifications"));
                Send(Center(), Sel("setDelegate:"), (nint)0);

                PoolPop(pool);

                // Resetting the flag makes the next post or read prepare the centre again.
                _prepared = false;
            }
        }
    }

    // The composition the headless check reads back, without the permission a unit test can never hold
    internal static (string Identifier, string Title, string Body, string Category, nuint Level,
        IReadOnlyList<string> Unanswered) Composed(SystemNotice notice, string id)
    {
        // The framework is loaded here because this path skips PrepareOnce and Center, and its
        // classes resolve only once it is loaded.
        NativeLibrary.Load(_framework);

        var pool = PoolPush();

        try
        {
            var request = Compose(notice, id);
            var content = Send(request, Sel("content"));
            var center = Class("UNUserNotificationCenter");
            var settings = Class("UNNotificationSettings");

            var unanswered = new List<string>();

            // instancesRespondToSelector: asks the class itself, so no centre or settings object
            // has to exist.
            unanswered.AddRange(_centerSelectors.Where(selector
                => SendForByte(center, Sel("instancesRespondToSelector:"), Sel(selector)) == 0));
            unanswered.AddRange(_settingsSelectors.Where(selector
                => SendForByte(settings, Sel("instancesRespondToSelector:"), Sel(selector)) == 0));

            // Every string is copied into managed memory before the finally pops the pool that
            // holds the native objects.
            return (Read(Send(request, Sel("identifier"))), Read(Send(content, Sel("title"))),
                Read(Send(content, Sel("body"))), Read(Send(content, Sel("categoryIdentifier"))),
                (nuint)Send(content, Sel("interruptionLevel")), unanswered);
        }
        finally
        {
            PoolPop(pool);
        }
    }

    /// <summary>
    /// The source is queued before the request is sent, so the callback finds it even if it fires
    /// at once on another thread. Its continuations run asynchronously, keeping awaiting code off
    /// the framework's callback thread.
    /// </summary>
    static Task<Permission> ReadSettingsAsync()
    {
        var source = new TaskCompletionSource<Permission>(TaskCreationOptions.RunContinuationsAsynchronously);

        _reading.Enqueue(source);

        InPool(() => Send(Center(), Sel("getNotificationSettingsWithCompletionHandler:"), _settingsBlock.Value));

        return source.Task;
    }

    static Task<bool> AddAsync(SystemNotice notice, string id)
    {
        // AddAsync prepares too, because AddWithoutPermissionAsync reaches it without going
        // through PostAsync.
        PrepareOnce();

        var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        _adding.Enqueue(source);

        InPool(() => Send(Center(), Sel("addNotificationRequest:withCompletionHandler:"), Compose(notice, id),
            _addedBlock.Value));

        return source.Task;
    }

    /// <summary>
    /// Sends that create autoreleased objects run inside this pool, which the finally pops even
    /// when the send throws.
    /// </summary>
    static void InPool(Action send)
    {
        var pool = PoolPush();

        try
        {
            send();
        }
        finally
        {
            PoolPop(pool);
        }
    }

    /// <summary>
    /// The request's content carries the notice's text, its Kind as the category identifier, and an
    /// interruption level chosen by TimeSensitive. The Kind is what ties the notice to the action
    /// that Prepare registered, and the request has no trigger.
    /// </summary>
    static nint Compose(SystemNotice notice, string id)
    {
        var content = Send(Send(Class("UNMutableNotificationContent"), Sel("alloc")), Sel("init"));

        Send(content, Sel("setTitle:"), String(notice.Title));
        Send(content, Sel("setBody:"), String(notice.Body));
        Send(content, Sel("setCategoryIdentifier:"), String(notice.Kind));
        Send(content, Sel("setInterruptionLevel:"),
            notice.TimeSensitive ? _interruptionTimeSensitive : _interruptionActive);

        var request = Send(Class("UNNotificationRequest"), Sel("requestWithIdentifier:content:trigger:"),
            String(id), content, (nint)0);

        // This releases the ownership that alloc and init gave this method; the returned request
        // comes from a class factory and is not released here.
        Send(content, Sel("release"));

        return request;
    }

    /// <summary>
    /// _prepared is set inside the lock before Prepare runs, so concurrent callers wait and then
    /// skip. Prepare therefore runs once until Dispose resets the flag.
    /// </summary>
    static void PrepareOnce()
    {
        using (_preparing.EnterScope())
        {
            if (!_prepared)
            {
                _prepared = true;

                InPool(Prepare);
            }
        }
    }

    static void Prepare()
    {
        var center = Center();

        // The centre holds one delegate and shows nothing on its own, which is the whole seam: ours decides
        Send(center, Sel("setDelegate:"), _delegate.Value);

        // What an earlier run showed and was never asked to leave is withdrawn, or it accretes across launches
        Send(center, Sel("removeAllDeliveredNotifications"));

        // Each notice kind gets one category with a single action, whose identifier is press and
        // whose title is the notice's action text.
        var categories = Send(Send(Class("NSMutableSet"), Sel("alloc")), Sel("init"));

        foreach (var notice in SystemNotice.All)
        {
            var action = Send(Class("UNNotificationAction"), Sel("actionWithIdentifier:title:options:"),
                String(_actionId), String(notice.Action), _foreground);

            var actions = Send(Class("NSArray"), Sel("arrayWithObject:"), action);
            var category = Send(Class("UNNotificationCategory"),
                Sel("categoryWithIdentifier:actions:intentIdentifiers:options:"), String(notice.Kind), actions,
                Send(Class("NSArray"), Sel("array")), (nuint)0);

            Send(categories, Sel("addObject:"), category);
        }

        Send(center, Sel("setNotificationCategories:"), categories);
        // The set came from alloc and init, so this method releases its own reference once the
        // centre has been handed the set.
        Send(categories, Sel("release"));
    }

    static nint Center()
    {
        // The framework must be loaded before the class lookup, since objc_getClass finds no class
        // from an image that is not loaded.
        NativeLibrary.Load(_framework);

        return Send(Class("UNUserNotificationCenter"), Sel("currentNotificationCenter"));
    }

    static nint MakeDelegate()
    {
        // This builds an NSObject subclass at runtime; its two methods are added before the class
        // is registered, and they answer the centre's delegate calls.
        var made = AllocateClass(Class("NSObject"), "QualeliaNotificationDelegate\0"u8.ToArray(), 0);

        // The type encoding means a void return, the receiver, the selector, then three objects:
        // the centre, the response or notification, and the completion block.
        AddMethod(made, Sel("userNotificationCenter:didReceiveNotificationResponse:withCompletionHandler:"),
            Marshal.GetFunctionPointerForDelegate(_onResponse), "v@:@@@\0"u8.ToArray());
        AddMethod(made, Sel("userNotificationCenter:willPresentNotification:withCompletionHandler:"),
            Marshal.GetFunctionPointerForDelegate(_onPresent), "v@:@@@\0"u8.ToArray());

        RegisterClass(made);

        // Prepare installs the single instance of the new class as the centre's delegate.
        return Send(Send(made, Sel("alloc")), Sel("init"));
    }

    static nint AuthorizedBlock() => GlobalBlock(Marshal.GetFunctionPointerForDelegate(_onAuthorized));

    static nint SettingsBlock() => GlobalBlock(Marshal.GetFunctionPointerForDelegate(_onSettings));

    static nint AddedBlock() => GlobalBlock(Marshal.GetFunctionPointerForDelegate(_onAdded));

    /// <summary>
    /// The block lives in unmanaged memory that is never freed, so its pointer stays valid for
    /// every later call. With IntPtr.Size 8 it takes 32 bytes: isa at 0, flags at 8, a zero
    /// reserved word at 12, invoke at 16 and the descriptor at 24.
    /// </summary>
    static nint GlobalBlock(nint invoke)
    {
        // The descriptor: a reserved word, then the size of the block
        var descriptor = Marshal.AllocHGlobal(2 * IntPtr.Size);
        Marshal.WriteIntPtr(descriptor, 0, 0);
        // The size field is 4 * IntPtr.Size, which is 32 in a 64-bit process and matches the block
        // allocated below.
        Marshal.WriteIntPtr(descriptor, IntPtr.Size, 4 * IntPtr.Size);

        var block = Marshal.AllocHGlobal(4 * IntPtr.Size);
        var system = NativeLibrary.Load("/usr/lib/libSystem.B.dylib");

        // The isa is the address of the runtime's global block class, taken from the system
        // library.
        Marshal.WriteIntPtr(block, 0, NativeLibrary.GetExport(system, "_NSConcreteGlobalBlock"));
        Marshal.WriteInt32(block, IntPtr.Size, _blockIsGlobal);
        Marshal.WriteInt32(block, IntPtr.Size + 4, 0);
        Marshal.WriteIntPtr(block, 2 * IntPtr.Size, invoke);
        Marshal.WriteIntPtr(block, 3 * IntPtr.Size, descriptor);

        return block;
    }

    // A refusal is an answer, not an error; the reads afterwards name what was granted
    static void OnAuthorized(nint block, byte granted, nint error)
    {
    }

    /// <summary>
    /// The callback answers the oldest waiting read, and each property send returns an integer that
    /// fits the nint that Send returns.
    /// </summary>
    static void OnSettings(nint block, nint settings)
    {
        if (_reading.TryDequeue(out var source))
        {
            source.TrySetResult(new Permission(Send(settings, Sel("authorizationStatus")),
                Send(settings, Sel("alertSetting")), Send(settings, Sel("alertStyle"))));
        }
    }

    static void OnAdded(nint block, nint error)
    {
        if (_adding.TryDequeue(out var source))
        {
            // A zero error pointer means the request was added.
            source.TrySetResult(error == 0);
        }
    }

    /// <summary>
    /// This runs when the user acts on a notice; the request identifier leads back to the press
    /// action stored when it was posted.
    /// </summary>
    static void OnResponse(nint self, nint selector, nint center, nint response, nint completion)
    {
        // Exceptions thrown by the action are swallowed so that none unwinds into the native
        // caller.
        try
        {
            var request = Send(Send(response, Sel("notification")), Sel("request"));

            // There is no entry when the notice was withdrawn, disposed, or posted by
            // AddWithoutPermissionAsync.
            if (_live.TryGetValue(Read(Send(request, Sel("identifier"))), out var pressed))
            {
                pressed();
            }
        }
        catch (Exception)
        {
        }

        // The completion handler runs on every path
        var block = Marshal.GetDelegateForFunctionPointer<Completed>(Marshal.ReadIntPtr(completion,
            2 * IntPtr.Size));

        // The invoke pointer sits at 2 * IntPtr.Size within the block, and invoke takes the block
        // itself as its first argument.
        block(completion);
    }

    static void OnPresent(nint self, nint selector, nint center, nint notification, nint completion)
    {
        // In the foreground too, the notice shows as a banner and in the list
        var block = Marshal.GetDelegateForFunctionPointer<PresentCompleted>(Marshal.ReadIntPtr(completion,
            2 * IntPtr.Size));

        // The options passed back are _presentAsBanner | _presentInList, which is 16 | 8 = 24.
        block(completion, _presentAsBanner | _presentInList);
    }

    /// <summary>
    /// A NUL is appended because stringWithUTF8String: reads a C string, and the NSString it
    /// returns is autoreleased, so callers run inside a pool.
    /// </summary>
    static nint String(string text) =>
        Send(Class("NSString"), Sel("stringWithUTF8String:"), System.Text.Encoding.UTF8.GetBytes(text + '\0'));

    /// <summary>
    /// A nil object reads as empty; otherwise the text is copied out of the UTF8String buffer into
    /// a managed string.
    /// </summary>
    static string Read(nint text) => text == 0 ? string.Empty :
        Marshal.PtrToStringUTF8(Send(text, Sel("UTF8String"))) ?? string.Empty;

    /// <summary>
    /// The name gets a NUL terminator for the C lookup, and a name the runtime has not registered
    /// yields 0.
    /// </summary>
    static nint Class(string name) => GetClass(System.Text.Encoding.UTF8.GetBytes(name + '\0'));

    static nint Sel(string name) => Selector(System.Text.Encoding.UTF8.GetBytes(name + '\0'));
}
