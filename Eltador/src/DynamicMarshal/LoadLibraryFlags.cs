/*
 * Bit flags passed to NativeMethods.LoadLibraryEx; [Flags] lets values be combined with bitwise
 * or.
 */
using System;

namespace Eltador.DynamicMarshal
{
    /// <summary>
    /// Flags of LoadLibraryEx.
    /// </summary>
    [Flags]
    internal enum LoadLibraryFlags : uint
    {
        DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
        LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008,
    }
}
