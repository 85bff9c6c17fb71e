/*
 * Turns a native call result into an ApiCallResult<T>. The native result holds one value, a
 * cleanup method and an error code, and the marshaller treats it as a one-element contiguous
 * collection so generated interop converts that single value. FromUnmanaged stores all three
 * parts. Asking for the managed destination throws ArchicadInternalException on any code other
 * than NO_ERROR, and ToManaged packs the converted value together with the code.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.Marshalling;

using Eltador.Archicad.ArchicadApi.Exceptions;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

[ContiguousCollectionMarshaller]
public static partial class ApiCallResultMarshaller<T, TUnmanaged>
    where TUnmanaged : unmanaged
{
    public partial struct NativeToManaged
    {
        public unsafe void FromUnmanaged(NativeApiCallResult<TUnmanaged> unmanaged)
        {
            // The cleanup method is kept, but none of the methods shown here invoke it.
            _unmanagedResult = unmanaged.Result;
            _cleanupMethod = unmanaged.CleanupMethod;
            _errCode = unmanaged.ErrCode;
        }

        /// <summary>
        /// UnscopedRef lets the span refer to this struct's own field. numElements is ignored, so
        /// the span always has length one.
        /// </summary>
        [UnscopedRef]
        public ReadOnlySpan<TUnmanaged> GetUnmanagedValuesSource(int numElements)
        {
            return new ReadOnlySpan<TUnmanaged>(in _unmanagedResult);
        }

        [UnscopedRef]
        public Span<T> GetManagedValuesDestination(int numElements)
        {
            // The check is made here, before any value is converted into the managed destination.
            if (_errCode != HostApiErrCode.NO_ERROR)
            {
                throw new ArchicadInternalException(_errCode);
            }

            return new Span<T>(ref _managedResult);
        }

        public ApiCallResult<T> ToManaged()
        {
            return new ApiCallResult<T> { Value = _managedResult, ErrCode = _errCode };
        }
    }
}
