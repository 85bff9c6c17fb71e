/*
 * Declares kernel32 calls that load a module, look up an exported symbol by name, and release the
 * module. Every handle from LoadLibraryEx is expected to be released with FreeLibrary.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.DynamicMarshal
{
    /// <summary>
    /// kernel32 module functions that <see cref="DllExaminer"/> uses.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, LoadLibraryFlags dwFlags);

        /// <summary>
        /// GetProcAddress exists only with an ANSI name parameter, hence CharSet.Ansi with
        /// ExactSpelling.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
