using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Eltador.Threading;

[SupportedOSPlatform("macos")]
public class MacOsDispatcher : IOperatingSystemDispatcher
{
    /// <summary>
    /// Address of the exported main-queue symbol itself, not a value read from it.
    /// </summary>
    private static readonly IntPtr MainDispatchQueue;

    static MacOsDispatcher()
    {
        // Load libdispatch library
        IntPtr libHandle = NativeLibrary.Load("/usr/lib/system/libdispatch.dylib");

        try
        {
            // Get a handle to _dispatch_main_q symbol. This is the variable what aliases the underlying C the DISPATCH_MAIN_QUEUE macro. 
            // All examples assume that you are actually taking the address of the MainDispatchQueue value
            // see https://developer.apple.com/documentation/xcode/using-the-latest-code-generation-features#gcd
            MainDispatchQueue = NativeLibrary.GetExport(libHandle, "_dispatch_main_q");
        }
        finally
        {
            // The library is freed right after the lookup; the address stays usable only because
            // libdispatch is a system library that the process keeps loaded.
            NativeLibrary.Free(libHandle);
        }
    }

    /// <summary>
    /// Queues the action on the main dispatch queue; Callback runs it there and frees its handle.
    /// </summary>
    public unsafe void Invoke(Action action)
    {
        var handle = GCHandle.Alloc(action);
        dispatch_async_f(MainDispatchQueue, GCHandle.ToIntPtr(handle), &Callback);
    }

    [DllImport("/usr/lib/system/libdispatch.dylib")]
    private static extern unsafe void dispatch_async_f(IntPtr queue, IntPtr context, delegate* unmanaged<IntPtr, void> work);

    /// <summary>
    /// Native callback target: context is a GCHandle to an Action, allocated by whoever enqueued
    /// it.
    /// </summary>
    [UnmanagedCallersOnly]
    internal static void Callback(IntPtr context)
    {
        var handle = GCHandle.FromIntPtr(context);  // Retrieve the context (our Action handle)
        var action = (Action)handle.Target!;
        // Freed before invoking, so the handle is released even if the action throws.
        handle.Free(); // Free the GCHandle to prevent memory leaks
        action(); // Call the action directly
    }
}
