/*
 * Works like ApiCallResultMarshaller, but checks the error code as soon as the native result
 * arrives and does not keep the code.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.Marshalling;

using Eltador.Archicad.ArchicadApi.Exceptions;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

[ContiguousCollectionMarshaller]
public static partial class ScopedApiCallResultMarshaller<T, TUnmanaged>
    where TUnmanaged : unmanaged
{
    public partial struct NativeToManaged
    {
        public unsafe void FromUnmanaged(NativeApiCallResult<TUnmanaged> unmanaged)
        {
            _unmanagedResult = unmanaged.Result;
            _cleanupMethod = unmanaged.CleanupMethod;

            // The result and cleanup method are already assigned when this throws. A failed call
            // never reaches span creation.
            if (unmanaged.ErrCode != HostApiErrCode.NO_ERROR)
            {
                throw new ArchicadInternalException(unmanaged.ErrCode);
            }
        }

        [UnscopedRef]
        public ReadOnlySpan<TUnmanaged> GetUnmanagedValuesSource(int numElements)
        {
            return new ReadOnlySpan<TUnmanaged>(in _unmanagedResult);
        }

        /// <summary>
        /// Always yields a one-element span over the managed result, whatever numElements is.
        /// </summary>
        [UnscopedRef]
        public Span<T> GetManagedValuesDestination(int numElements)
        {
            return new Span<T>(ref _managedResult);
        }
    }
}
