using System;

namespace Eltador.DynamicMarshal
{
    /// <summary>
    /// Utility-class for examine DLL-files. Has the ability
    /// to check whether the given DLL exports a given method or not.
    /// 
    /// The implementation of this class is based on this CodeProject-Article:
    /// http://www.codeproject.com/KB/DLL/DLLInspector.aspx
    /// </summary>
    public class DllExaminer : Disposable
    {
        private IntPtr _library;

        /// <summary>
        /// Loads a given Dll for later examination.
        /// </summary>
        /// <param name="filename">The Filename of the Dll.</param>
        public DllExaminer(string filename)
        {
            // Maps the file without running its DllMain or loading its dependencies, so a DLL with
            // missing dependencies can still be examined; LoadLibraryEx failure leaves the handle
            // zero.
            _library = NativeMethods.LoadLibraryEx(
                filename,
                IntPtr.Zero,
                LoadLibraryFlags.DONT_RESOLVE_DLL_REFERENCES |
                LoadLibraryFlags.LOAD_WITH_ALTERED_SEARCH_PATH);
        }

        /// <summary>
        /// Checks whether the loaded Library contains a specific method.
        /// </summary>
        /// <param name="name">Name of the method.</param>
        /// <returns>True if the method was found, otherwise False.</returns>
        public bool HasMethod(string name)
        {
            // A failed load makes every lookup report false instead of passing a null module to
            // GetProcAddress.
            if (_library == IntPtr.Zero) return false;

            return NativeMethods.GetProcAddress(_library, name) != IntPtr.Zero;
        }

        /// <summary>
        /// Frees the loaded library.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Zeroing the handle after freeing keeps repeated Dispose calls from freeing the same
            // module twice.
            if (_library != IntPtr.Zero)
            {
                NativeMethods.FreeLibrary(_library);
                _library = IntPtr.Zero;
            }
        }
    }
}
