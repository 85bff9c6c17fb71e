using System.Runtime.InteropServices.Marshalling;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// Like <see cref="ApiCallResultMarshaller{T, TUnmanaged}"/>, but the native result is freed only
/// when the returned <see cref="ScopedApiCallResult{T}.Cleanup"/> runs.
/// </summary>
[CustomMarshaller(typeof(ScopedApiCallResult<>), MarshalMode.ManagedToUnmanagedOut, typeof(ScopedApiCallResultMarshaller<,>.NativeToManaged))]
public static partial class ScopedApiCallResultMarshaller<T, TUnmanaged>
{
    public unsafe partial struct NativeToManaged
    {
        private TUnmanaged _unmanagedResult;
        private delegate* unmanaged[Stdcall]<void*, void> _cleanupMethod;
        private T _managedResult;

        /// <summary>
        /// Nothing is freed here: the returned <see cref="ScopedApiCallResult{T}.Cleanup"/> does it.
        /// </summary>
        public void Free()
        {
        }

        public ScopedApiCallResult<T> ToManaged()
        {
            var result = _unmanagedResult;
            var cleanupMethod = (nint)_cleanupMethod;
            return new ScopedApiCallResult<T>
            {
                Value = _managedResult,
                Cleanup = () => NativeApiCallResult<TUnmanaged>.CleanUp(result, (delegate* unmanaged[Stdcall]<void*, void>)cleanupMethod)
            };
        }
    }
}
