/*
 * Keeps a GCHandle as a native-sized pointer and frees it on Dispose, ending the handle's hold on
 * its target.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi;

internal class CallbackHandleWrapper : IDisposable
{
    private readonly nint _handlePointer;

    public CallbackHandleWrapper(GCHandle handle)
    {
        _handlePointer = GCHandle.ToIntPtr(handle);
    }

    public void Dispose()
    {
        GCHandle.FromIntPtr(_handlePointer).Free();
    }
}
