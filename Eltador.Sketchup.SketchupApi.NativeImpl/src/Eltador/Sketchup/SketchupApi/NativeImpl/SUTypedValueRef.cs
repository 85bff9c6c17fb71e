/*
 * Wraps a native typed value: Create allocates it, other native calls fill it, ToObject or the
 * explicit string cast read it, and Release frees it. ToObject switches on the stored type and
 * boxes the matching managed value.
 */
using System;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUTypedValueRef
    {
        public IntPtr Handle { get; set; }

        public static SUTypedValueRef Create()
        {
            NativeApi.Do.SUTypedValueCreate(out var r);
            return r;
        }

        public void Release()
        {
            NativeApi.Do.SUTypedValueRelease(ref this);
        }

        public SUTypedValueType GetValueType()
        {
            NativeApi.Do.SUTypedValueGetType(this, out var r);
            return r;
        }

        /// <summary>
        /// ToObject has no STRING case, so a string value has to be read with this cast; the
        /// temporary native string is released in finally.
        /// </summary>
        public static explicit operator string(SUTypedValueRef typedValue)
        {
            var str = SUStringRef.Create();
            try
            {
                NativeApi.Do.SUTypedValueGetString(typedValue, ref str);
                return str.ToString();
            }
            finally
            {
                str.Release();
            }
        }

        public object ToObject()
        {
            // Types without a case, such as BYTE, FLOAT, COLOR, STRING or ARRAY, reach default and
            // throw ArgumentOutOfRangeException; EMPTY yields null.
            switch (GetValueType())
            {
                case SUTypedValueType.EMPTY:
                    return null;
                case SUTypedValueType.INT32:
                    NativeApi.Do.SUTypedValueGetInt32(this, out var int32Value);
                    return int32Value;
                case SUTypedValueType.DOUBLE:
                    NativeApi.Do.SUTypedValueGetDouble(this, out var double_value);
                    return double_value;
                case SUTypedValueType.BOOL:
                    NativeApi.Do.SUTypedValueGetBool(this, out var boolValue);
                    return boolValue;
                case SUTypedValueType.TIME:
                    NativeApi.Do.SUTypedValueGetTime(this, out var timeValue);
                    // TIME comes back as a boxed long.
                    return timeValue;
                case SUTypedValueType.VECTOR3D:
                    NativeApi.Do.SUTypedValueGetVector3d(this, out dvec3 vec3);
                    return vec3;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
