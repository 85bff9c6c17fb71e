/*
 * Declares P/Invoke bindings to the Objective-C runtime in libobjc. They look up classes and
 * selectors, send messages, and build a new class at run time with a native callback as a method.
 * Such a class is allocated, given its methods, registered, and only then instantiated.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Eltador;

/// <summary>
/// Objective-C runtime entry points through which <see cref="MacOsApplication"/> reaches AppKit.
/// </summary>
[SupportedOSPlatform("macos")]
internal static class AppKit
{
    private const string ObjCLibrary = "/usr/lib/libobjc.dylib";

    /// <summary>
    /// Method implementation for a notification observer: receiver, selector, NSNotification.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NotificationDelegate(nint observer, nint selector, nint notification);

    [DllImport(ObjCLibrary)]
    public static extern nint objc_getClass(string name);

    [DllImport(ObjCLibrary)]
    public static extern nint sel_registerName(string name);

    /// <summary>
    /// objc_msgSend takes a variable argument list, so each argument shape needs its own overload
    /// with fixed parameter types.
    /// </summary>
    [DllImport(ObjCLibrary)]
    public static extern nint objc_msgSend(nint receiver, nint selector);

    [DllImport(ObjCLibrary)]
    public static extern nint objc_msgSend(nint receiver, nint selector, bool argument);

    /// <summary>
    /// The string is marshalled as null-terminated UTF-8.
    /// </summary>
    [DllImport(ObjCLibrary)]
    public static extern nint objc_msgSend(nint receiver, nint selector, [MarshalAs(UnmanagedType.LPUTF8Str)] string argument);

    [DllImport(ObjCLibrary)]
    public static extern nint objc_msgSend(nint receiver, nint selector, nint argument1, nint argument2, nint argument3, nint argument4);

    /// <summary>
    /// Methods must be added between this call and objc_registerClassPair, because a registered
    /// class is fixed.
    /// </summary>
    [DllImport(ObjCLibrary)]
    public static extern nint objc_allocateClassPair(nint superclass, string name, int extraBytes);

    [DllImport(ObjCLibrary)]
    public static extern void objc_registerClassPair(nint objectClass);

    /// <summary>
    /// The delegate becomes a native function pointer, so it must stay referenced for as long as
    /// the class can call it. types is an Objective-C type-encoding string.
    /// </summary>
    [DllImport(ObjCLibrary)]
    public static extern bool class_addMethod(nint objectClass, nint selector, NotificationDelegate implementation, string types);

    [DllImport(ObjCLibrary)]
    public static extern nint class_createInstance(nint objectClass, int extraBytes);
}
