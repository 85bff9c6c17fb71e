/*
 * Reads a heliodon record from native memory into a SollavexHeliodonMarshalingData object when
 * interop code uses this class as a custom marshaler. The runtime gets an instance from
 * GetInstance and calls MarshalNativeToManaged with the record's pointer. Only the
 * native-to-managed direction does anything; the reverse throws and both clean-up methods are
 * empty.
 */
using System;
using System.Runtime.InteropServices;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Geolocation
{
    /// <summary>
    /// Reads a native heliodon record (strings as UTF-16 pointers, flags as single bytes) into
    /// SollavexHeliodonMarshalingData. The native side owns the record; nothing is freed here.
    /// </summary>
    public sealed class SollavexHeliodonMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// Sequential layout means the field order and types must match the native record exactly,
        /// or every later field is read at the wrong offset; NorthAngle is read inline as a 4×4
        /// matrix of doubles.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeHeliodon
        {
            public int Id;
            public IntPtr Name;
            public byte IsActive;
            public int Month;
            public int Day;
            public IntPtr Time;
            public byte IsDaylightSavings;
            public double Latitude;
            public byte IsNorth;
            public double Longitude;
            public byte IsEast;
            public dmat4 NorthAngle;
            public IntPtr TimeZone;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            // A null pointer yields a null result instead of an exception.
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }

            // Copies the whole record in one step; each flag byte becomes true for any non-zero
            // value, and the three string pointers are read as null-terminated UTF-16.
            var native = Marshal.PtrToStructure<NativeHeliodon>(pNativeData);
            return new SollavexHeliodonMarshalingData
            {
                Id = native.Id,
                Name = Marshal.PtrToStringUni(native.Name),
                IsActive = native.IsActive != 0,
                Month = native.Month,
                Day = native.Day,
                Time = Marshal.PtrToStringUni(native.Time),
                IsDaylightSavings = native.IsDaylightSavings != 0,
                Latitude = native.Latitude,
                IsNorth = native.IsNorth != 0,
                Longitude = native.Longitude,
                IsEast = native.IsEast != 0,
                NorthAngle = native.NorthAngle,
                TimeZone = Marshal.PtrToStringUni(native.TimeZone)
            };
        }

        /// <summary>
        /// Passing a managed object to native code through this marshaler always throws.
        /// </summary>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            throw new NotSupportedException();
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        /// <summary>
        /// The cookie is ignored, and each call returns a new marshaler.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new SollavexHeliodonMarshaler();
        }
    }
}
