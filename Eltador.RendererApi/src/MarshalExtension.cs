/*
 * Bridges managed callbacks and data to the native renderer interface. Each MakePinnedDelegate
 * overload wraps the caller's delegate in a new delegate of the same type and allocates a GCHandle
 * to that wrapper, so the garbage collector cannot collect it while native code may still call it.
 * The EltadorCallbackProc and CallbackProcExt overloads free their handle on the first call, which
 * suits callbacks fired once. The other overloads return the handle through an out parameter, and
 * the caller must free it. Marshal encodes a string into a fixed-size, terminator-ended byte
 * buffer, and MarshallingHelper copies native arrays into managed uint and struct arrays.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.RendererApi
{
    public static class MarshalExtensions
    {
        /// <summary>
        /// Single-use wrapper. A null delegate gives null here, whereas the overloads with an out
        /// handle throw instead.
        /// </summary>
        public static EltadorAPI.EltadorCallbackProc? MakePinnedDelegate(this EltadorAPI.EltadorCallbackProc? @delegate)
        {
            if (@delegate == null)
            {
                return null;
            }

            // The handle variable is declared before the lambda so the lambda captures the
            // variable itself. The wrapper therefore frees the handle assigned after the lambda is
            // built, not this empty one.
            var handle = new GCHandle();
            EltadorAPI.EltadorCallbackProc pinningDelegate = code =>
            {
                try
                {
                    // Freeing comes first, so after the first native call nothing here keeps the
                    // wrapper alive. It is meant to be invoked only once.
                    handle.Free();
                }
                finally
                {
                    // The finally block runs the caller's delegate even if Free throws.
                    @delegate(code);
                }
            };

            // Allocated only now, because the handle must target the finished wrapper. The lambda
            // reads this same captured variable when it runs.
            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        /// <summary>
        /// Same single-use pattern as the overload above, forwarding both the code and the text
        /// argument.
        /// </summary>
        public static EltadorAPI.CallbackProcExt? MakePinnedDelegate(this EltadorAPI.CallbackProcExt? @delegate)
        {
            if (@delegate == null)
            {
                return null;
            }

            var handle = new GCHandle();
            EltadorAPI.CallbackProcExt pinningDelegate = (code, text) =>
            {
                try
                {
                    handle.Free();
                }
                finally
                {
                    @delegate(code, text);
                }
            };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        /// <summary>
        /// A null delegate throws ArgumentException, although the return type stays nullable. The
        /// handle returned through out keeps the wrapper alive until the caller frees it. Freeing
        /// it while native code still holds the callback lets the wrapper be collected.
        /// </summary>
        public static EltadorAPI.EltadorCallbackCameraParamsChanged? MakePinnedDelegate(
            this EltadorAPI.EltadorCallbackCameraParamsChanged? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // The CameraParams argument is taken and forwarded with in, so the struct is passed by
            // read-only reference and not copied.
            EltadorAPI.EltadorCallbackCameraParamsChanged pinningDelegate = (in EltadorAPI.CameraParams onParamsChanged) => { @delegate.Invoke(in onParamsChanged); };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackMovementModeChanged? MakePinnedDelegate(
            this EltadorAPI.EltadorCallbackMovementModeChanged? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // Same pattern as the camera overload: the wrapper only forwards the single argument,
            // and the caller frees the out handle.
            EltadorAPI.EltadorCallbackMovementModeChanged pinningDelegate = movementMode =>
                {
                    @delegate.Invoke(movementMode);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackCameraTransitionEnded? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackCameraTransitionEnded? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackCameraTransitionEnded pinningDelegate = terminationCause => { @delegate.Invoke(terminationCause); };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackEntitySelectionStatusChanged? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackEntitySelectionStatusChanged? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // All five arguments are forwarded unchanged and in the same order.
            EltadorAPI.EltadorCallbackEntitySelectionStatusChanged pinningDelegate =
                (modelId, instanceId, selectionTargetType, statusChange, worldspacePosition) =>
                {
                    @delegate.Invoke(modelId, instanceId, selectionTargetType, statusChange, worldspacePosition);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackAnnotationSelectionStatusChanged? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackAnnotationSelectionStatusChanged? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackAnnotationSelectionStatusChanged pinningDelegate =
                (annotationId, statusChange) =>
                {
                    @delegate.Invoke(annotationId, statusChange);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackKeyStateChange? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackKeyStateChange? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // Parameterless callback. The wrapper exists only so that a separate object can be
            // held by the returned handle.
            EltadorAPI.EltadorCallbackKeyStateChange pinningDelegate = () => { @delegate.Invoke(); };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackMouseWheelDelta? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackMouseWheelDelta? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // userData is passed through untouched, so whatever value the native side supplies
            // reaches the caller's delegate.
            EltadorAPI.EltadorCallbackMouseWheelDelta pinningDelegate =
                (wheelDelta, userData) => { @delegate.Invoke(wheelDelta, userData); };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackContextMenuOpen? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackContextMenuOpen? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackContextMenuOpen pinningDelegate = () => { @delegate.Invoke(); };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }


        public static EltadorAPI.EltadorCallbackProcProgress? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackProcProgress? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // Same pattern for a progress callback. The percentage is forwarded as received,
            // without scaling or clamping.
            EltadorAPI.EltadorCallbackProcProgress pinningDelegate = (progressPercentage) =>
            {
                @delegate.Invoke(progressPercentage);
            };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackKeyframeEnteredInteractively? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackKeyframeEnteredInteractively? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackKeyframeEnteredInteractively pinningDelegate = (enteredKeyframeIndex) =>
            {
                @delegate.Invoke(enteredKeyframeIndex);
            };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackKeyframeCreatedInteractively? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackKeyframeCreatedInteractively? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackKeyframeCreatedInteractively pinningDelegate = (createdKeyframeIndex) =>
            {
                @delegate.Invoke(createdKeyframeIndex);
            };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackInputDeviceChange? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackInputDeviceChange? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackInputDeviceChange pinningDelegate = (mainInputDevice) =>
            {
                @delegate.Invoke(mainInputDevice);
            };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackMouseEntityInteractionEvent? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackMouseEntityInteractionEvent? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // The parameter types are written out, and interactionParams is forwarded by ref.
            // Writes made by the caller's delegate therefore land in the same
            // EntityMouseInteractionParams the native caller passed.
            EltadorAPI.EltadorCallbackMouseEntityInteractionEvent pinningDelegate =
                (SceneEntityType entityType, uint modelId, uint instanceId, EntityInteractionEventKind change, ref EltadorAPI.EntityMouseInteractionParams interactionParams) =>
                {
                    @delegate.Invoke(entityType, modelId, instanceId, change, ref interactionParams);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackPlaceholderPlaced? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackPlaceholderPlaced? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // The three arguments are forwarded as received. No copying or conversion of the
            // transformation happens in the wrapper.
            EltadorAPI.EltadorCallbackPlaceholderPlaced pinningDelegate =
                (placeholderId, instanceCount, transformation) =>
                {
                    @delegate.Invoke(placeholderId, instanceCount, transformation);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackPlaceholderTransformationStatusChanged pinningDelegate =
                (placeholderId, instanceId, newStatus) =>
                {
                    @delegate.Invoke(placeholderId, instanceId, newStatus);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackPlaceholderTransformed? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackPlaceholderTransformed? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackPlaceholderTransformed pinningDelegate =
                (placeholderId, instanceId, transformation) =>
                {
                    @delegate.Invoke(placeholderId, instanceId, transformation);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackAreaSelectionStateChanged? MakePinnedDelegate(
            this EltadorAPI.EltadorCallbackAreaSelectionStateChanged? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackAreaSelectionStateChanged pinningDelegate = (isActive) =>
            {
                @delegate.Invoke(isActive);
            };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        /// <summary>
        /// Parameterless callback with the same handle ownership as the overloads above.
        /// </summary>
        public static EltadorAPI.EltadorCallbackAreaSelectionChanged? MakePinnedDelegate(
            this EltadorAPI.EltadorCallbackAreaSelectionChanged? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackAreaSelectionChanged pinningDelegate = () =>
            {
                @delegate.Invoke();
            };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackAssetDistributionGenerated? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackAssetDistributionGenerated? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // numInstances, modelIds and transformations are forwarded as received. Turning them
            // into managed arrays is left to the caller's delegate, for example with
            // MarshallingHelper.
            EltadorAPI.EltadorCallbackAssetDistributionGenerated pinningDelegate =
                (numInstances, modelIds, transformations) =>
                {
                    @delegate.Invoke(numInstances, modelIds, transformations);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackGroupTranslationUpdate? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackGroupTranslationUpdate? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // Forwards the drag state and translation unchanged. The caller frees the out handle
            // once the callback is unregistered.
            EltadorAPI.EltadorCallbackGroupTranslationUpdate pinningDelegate =
                (dragState, translation) =>
                {
                    @delegate.Invoke(dragState, translation);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackDateParamsChange? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackDateParamsChange? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            EltadorAPI.EltadorCallbackDateParamsChange pinningDelegate =
                (date) =>
                {
                    @delegate.Invoke(date);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        public static EltadorAPI.EltadorCallbackOnUpdateDragAreaSelection? MakePinnedDelegate(
          this EltadorAPI.EltadorCallbackOnUpdateDragAreaSelection? @delegate, out GCHandle handle)
        {
            if (@delegate == null)
            {
                throw new ArgumentException();
            }

            handle = new GCHandle();
            // Forwards the selection event, the count and the selected ids unchanged. The count
            // and ids reach the caller's delegate exactly as the native side passed them.
            EltadorAPI.EltadorCallbackOnUpdateDragAreaSelection pinningDelegate =
                (selectionEvent, numberOfSelectedEntities, selectedEntityIds) =>
                {
                    @delegate.Invoke(selectionEvent, numberOfSelectedEntities, selectedEntityIds);
                };

            handle = GCHandle.Alloc(pinningDelegate);
            return pinningDelegate;
        }

        /// <summary>
        /// Returns a buffer of exactly maxSizeBytes bytes: as many leading encoded bytes as fit
        /// before a terminator, then the encoded terminator, then zeros. With UTF-8 and
        /// maxSizeBytes 8, "abcdefghij" encodes to 10 bytes and the terminator takes 1, so bytes 0
        /// to 6 hold "abcdefg" and byte 7 is 0. The cut counts bytes, so a multi-byte character can
        /// be split at the limit.
        /// </summary>
        public static byte[] Marshal(this string str, Encoding enc, int maxSizeBytes)
        {
            // A null string is treated as empty, which yields the terminator followed by zeros.
            if (str == null)
                str = string.Empty;

            var byteCount = enc.GetByteCount(str);
            var bytes = enc.GetBytes(str);
            // Room for the terminator is reserved first, 1 byte in UTF-8 or 2 in UTF-16. If the
            // whole string fits, copiedByteCount is its full encoded length.
            var copiedByteCount = Math.Min(byteCount, maxSizeBytes - enc.GetByteCount("\0"));
            var buffer = new byte[maxSizeBytes];

            for (var i = 0; i < copiedByteCount; i++)
            {
                buffer[i] = bytes[i];
            }

            // Writes the encoded terminator right after the copied bytes. The rest of the buffer
            // stays zero from the array allocation.
            for (var j = 0; j < enc.GetByteCount("\0"); j++)
            {
                buffer[copiedByteCount + j] = enc.GetBytes("\0")[j];
            }

            return buffer;
        }
    }

    /// <summary>
    /// Copies native arrays, given as an element count and a pointer, into new managed arrays. The
    /// pointer must address at least arrayLength readable elements.
    /// </summary>
    public static class MarshallingHelper
    {
        public static uint[] MarshallToUintArray(uint arrayLength, IntPtr array)
        {
            // A zero length returns an empty array without reading the pointer.
            if (arrayLength == 0)
            {
                return new uint[] {};
            }

            // NOTE: DO NOT REPLACE TYPE int[] with uint[] because we get a collection initializer modification mismatch during runtime!
            var intArray = new Int32[arrayLength];
            // Marshal.Copy has no uint overload, so the values are read as Int32 first.
            // arrayLength is cast to int for the copy count.
            Marshal.Copy(array, intArray, 0, (int) arrayLength);

            var uintArray = new UInt32[arrayLength];
            // BlockCopy moves raw bytes, 4 per element, so each bit pattern is kept: an int of -1
            // becomes 4294967295 as a uint.
            Buffer.BlockCopy(intArray, 0, uintArray, 0, intArray.Length * sizeof(int));

            return uintArray;
        }

        /// <summary>
        /// Reads arrayLength values of T laid out back to back in native memory. Each is converted
        /// with Marshal.PtrToStructure into a new managed array.
        /// </summary>
        public static T[] MarshallToStructArray<T>(uint arrayLength, IntPtr array)
        {
            if (arrayLength == 0)
            {
                return new T[] { };
            }

            var structArray = new T[arrayLength];
            // The stride is the unmanaged size of T from Marshal.SizeOf, so the native array must
            // use that same layout and packing.
            int offset = Marshal.SizeOf(typeof(T));

            // The base address is taken as a 64-bit number so that element offsets can be added to
            // it.
            long ptr = array.ToInt64();

            for (int i = 0; i < arrayLength; i++)
            {
                // Element i starts at the base address plus i times the stride. With a 12-byte
                // struct, the element at i = 2 is read 24 bytes in.
                var newPtr = new IntPtr(ptr + (i * offset));
                structArray[i] = Marshal.PtrToStructure<T>(newPtr);
            }
            return structArray;
        }
    }
}
