/*
 * Wraps a completion callback handed to native code so that the delegate native code holds stays
 * reachable until it fires. Each ToUnmanaged builds a thunk holding the original callback and a
 * GCHandle to a new delegate bound to the thunk's Dispatch. Dispatch frees that handle and then
 * calls the original callback. The returned delegate should be invoked exactly once: if it is
 * never called, the handle stays allocated, and a second call makes Free throw after the callback
 * still runs.
 */
using System.Runtime.InteropServices;

namespace RendererInterop
{
    public static class UnmanagedCallbacks
    {
        public static NativeApi.ResultHandler ToUnmanaged(this NativeApi.ResultHandler rawFunction)
        {
            var thunk = new ReleaseThunk();
            thunk.Callback = rawFunction;
            if (thunk.Callback == null)
            {
                return null;
            }

            thunk.Handle = default(GCHandle);
            var managedFunction = new NativeApi.ResultHandler(thunk.Dispatch);
            // The handle must refer to the exact delegate that is returned, so it can only be
            // taken once that delegate exists.
            thunk.Handle = GCHandle.Alloc(managedFunction);

            return managedFunction;
        }

        public static NativeApi.ResultWithPathHandler ToUnmanaged(this NativeApi.ResultWithPathHandler rawFunction)
        {
            var thunk = new ReleaseThunkWithString();
            thunk.Callback = rawFunction;
            if (thunk.Callback == null)
            {
                return null;
            }

            thunk.Handle = default(GCHandle);
            var managedFunction = new NativeApi.ResultWithPathHandler(thunk.Dispatch);
            thunk.Handle = GCHandle.Alloc(managedFunction);

            return managedFunction;
        }

        private sealed class ReleaseThunk
        {
            public GCHandle Handle;
            public NativeApi.ResultHandler Callback;

            internal void Dispatch(int result)
            {
                try
                {
                    // Freeing inside try, with the callback in finally, means the callback still
                    // runs even if Free throws.
                    Handle.Free();
                }
                finally
                {
                    Callback(result);
                }
            }
        }

        private sealed class ReleaseThunkWithString
        {
            public GCHandle Handle;
            public NativeApi.ResultWithPathHandler Callback;

            internal void Dispatch(int result, string tempPath)
            {
                try
                {
                    Handle.Free();
                }
                finally
                {
                    Callback(result, tempPath);
                }
            }
        }
    }
}
