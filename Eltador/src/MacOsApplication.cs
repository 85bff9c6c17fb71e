/*
 * Exposes macOS application activation through the Objective-C runtime. It raises Activated and
 * Deactivated when the app becomes or stops being the active application, and it can bring the app
 * to the front. On first use of the class, the static constructor creates an observer class at run
 * time whose two methods call back into managed code. It then subscribes that observer to the
 * default notification center for the shared application's notifications. Class and selector
 * handles are looked up in static field initializers, which run before that constructor.
 */
using System.Runtime;
using System.Runtime.Versioning;

namespace Eltador;

[SupportedOSPlatform("macos")]
public static class MacOsApplication
{
    public static event EventHandler? Activated;
    public static event EventHandler? Deactivated;

    private static readonly nint BaseClass = AppKit.objc_getClass("NSObject");
    private static readonly nint StringClass = AppKit.objc_getClass("NSString");
    private static readonly nint StringWithUtf8StringSelector = AppKit.sel_registerName("stringWithUTF8String:");
    private static readonly nint ApplicationClass = AppKit.objc_getClass("NSApplication");
    private static readonly nint SharedApplicationSelector = AppKit.sel_registerName("sharedApplication");
    private static readonly nint ActivateIgnoringOtherAppSelector = AppKit.sel_registerName("activateIgnoringOtherApps:");
    private static readonly nint NotificationCenterClass = AppKit.objc_getClass("NSNotificationCenter");
    private static readonly nint DefaultCenterSelector = AppKit.sel_registerName("defaultCenter");
    private static readonly nint AddObserverSelector = AppKit.sel_registerName("addObserver:selector:name:object:");

    private const string ActivatedNotificationName = "NSApplicationDidBecomeActiveNotification";
    private const string DeactivatedNotificationName = "NSApplicationDidResignActiveNotification";
    private const string ObserverClassName = "EltadorApplicationObserver";
    private const string ActivatedDelegateName = "notifyActivated";
    private const string DeactivatedDelegateName = "notifyDeactivated";
    /// <summary>
    /// Kept in static fields so the delegates handed to native code stay referenced and are not
    /// garbage collected while Objective-C can still call them.
    /// </summary>
    private static readonly AppKit.NotificationDelegate ActivatedDelegate = NotifyActivated;
    private static readonly AppKit.NotificationDelegate DeactivatedDelegate = NotifyDeactivated;

    static MacOsApplication()
    {
        var notificationCenter = GetDefaultNotificationCenter();
        var sender = GetSharedApplication();
        var observer = CreateObserver();
        RegisterEvent(notificationCenter, sender, observer, ActivatedNotificationName, ActivatedDelegateName);
        RegisterEvent(notificationCenter, sender, observer, DeactivatedNotificationName, DeactivatedDelegateName);
    }

    public static void Activate()
    {
        // Sends activateIgnoringOtherApps: with YES to the shared application, which brings it to
        // the front even when another application is active.
        AppKit.objc_msgSend(GetSharedApplication(), ActivateIgnoringOtherAppSelector, true);
    }

    private static nint GetDefaultNotificationCenter()
    {
        return AppKit.objc_msgSend(NotificationCenterClass, DefaultCenterSelector);
    }

    private static nint GetSharedApplication()
    {
        return AppKit.objc_msgSend(ApplicationClass, SharedApplicationSelector);
    }

    private static void RegisterEvent(nint notificationCenter, nint sender, nint observer, string notificationName, string callbackName)
    {
        // Notification names must be NSString objects, so the managed string is converted with
        // stringWithUTF8String: first.
        var notification = AppKit.objc_msgSend(StringClass, StringWithUtf8StringSelector, notificationName);
        // Passing the shared application as the object argument limits the observer to
        // notifications posted by that sender.
        AppKit.objc_msgSend(notificationCenter, AddObserverSelector, observer, AppKit.sel_registerName(callbackName), notification, sender);
    }

    private static nint CreateObserver()
    {
        // Creates a subclass of NSObject at run time; its methods must be added before
        // objc_registerClassPair is called.
        var objectClass = AppKit.objc_allocateClassPair(BaseClass, ObserverClassName, 0);
        // Objective-C type encoding: void return, receiver object, selector, then one object
        // argument (the notification), matching the three nint parameters of the callbacks.
        var types = "v@:@";
        AppKit.class_addMethod(objectClass, AppKit.sel_registerName(ActivatedDelegateName), ActivatedDelegate, types);
        AppKit.class_addMethod(objectClass, AppKit.sel_registerName(DeactivatedDelegateName), DeactivatedDelegate, types);
        AppKit.objc_registerClassPair(objectClass);
        // A single instance observes both notifications.
        return AppKit.class_createInstance(objectClass, 0);
    }

    private static void NotifyActivated(nint observer, nint selector, nint notification)
    {
        // The sender is null because the class is static.
        Activated?.Invoke(null, EventArgs.Empty);
    }

    private static void NotifyDeactivated(nint observer, nint selector, nint notification)
    {
        Deactivated?.Invoke(null, EventArgs.Empty);
    }
}
