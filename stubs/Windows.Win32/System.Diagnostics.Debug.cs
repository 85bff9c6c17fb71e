// Stands in for the CsWin32-generated declarations (Windows.Win32.System.Diagnostics.Debug) that Eltador.Platform uses;
// the generator is not served here.
using global::System;

namespace Windows.Win32.System.Diagnostics.Debug
{
    /// <summary>Flags for FormatMessage.</summary>
    [Flags]
    public enum FORMAT_MESSAGE_OPTIONS : uint
    {
        FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100,
        FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200,
        FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000,
    }
}
