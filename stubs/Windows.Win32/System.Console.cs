// Stands in for the CsWin32-generated declarations (Windows.Win32.System.Console) that Eltador uses;
// the generator is not served here.
using global::System;

namespace Windows.Win32.System.Console
{
    /// <summary>The standard device whose handle GetStdHandle returns.</summary>
    public enum STD_HANDLE : uint
    {
        STD_OUTPUT_HANDLE = unchecked((uint)-11),
    }

    /// <summary>Console input and output modes.</summary>
    [Flags]
    public enum CONSOLE_MODE : uint
    {
        ENABLE_ECHO_INPUT = 0x0004,
    }
}
