/*
 * StdCall callback that maps a UTF-16 input string to a string returned as a BSTR.
 */
using System.Runtime.InteropServices;

namespace MaterialConversion {
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.BStr)]
    public delegate string PaletteAddedMessageDelegate([MarshalAs(UnmanagedType.LPWStr)] string input);
}
