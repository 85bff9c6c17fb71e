/*
 * Wraps a native string handle; Create and Release bracket its lifetime, and ToString copies its
 * UTF-8 contents into a managed string.
 */
using System;
using System.Text;

namespace Eltador.Sketchup.SketchupApi.NativeImpl
{
    public struct SUStringRef
    {
        public IntPtr Handle { get; set; }

        public static SUStringRef Create()
        {
            NativeApi.Do.SUStringCreate(out var stringRef);
            return stringRef;
        }

        public void Release()
        {
            NativeApi.Do.SUStringRelease(ref this);
        }

        public override string ToString()
        {
            // A zero handle returns the text "<null>" without a native call.
            if (Handle == IntPtr.Zero)
            {
                return "<null>";
            }
            
            NativeApi.Do.SUStringGetUTF8Length(this, out var length);
            // The buffer holds the reported length plus the terminator, which is not decoded.
            var array = new byte[length + 1];
            NativeApi.Do.SUStringGetUTF8(this, length + 1, array, out length);
            // With a length of 5, six bytes are requested and the first five decoded.
            return Encoding.UTF8.GetString(array, 0, array.Length - 1);
        }
    }
}
