using System.Runtime.InteropServices.Marshalling;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// Returns of the wrapper's service functions: the result is converted by the element marshaller,
/// then the host frees what it allocated for it.
/// </summary>
[CustomMarshaller(typeof(ApiCallResult<>), MarshalMode.ManagedToUnmanagedOut, typeof(ApiCallResultMarshaller<,>.NativeToManaged))]
public static partial class ApiCallResultMarshaller<T, TUnmanaged>
{
    public unsafe partial struct NativeToManaged
    {
        private TUnmanaged _unmanagedResult;
        private delegate* unmanaged[Stdcall]<void*, void> _cleanupMethod;
        private HostApiErrCode _errCode;
        private T _managedResult;

        /// <summary>
        /// The values were copied by now, so the native result is freed.
        /// </summary>
        public void Free() => NativeApiCallResult<TUnmanaged>.CleanUp(_unmanagedResult, _cleanupMethod);
    }
}
