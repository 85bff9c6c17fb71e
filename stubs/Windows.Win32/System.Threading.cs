// Stands in for the CsWin32-generated declarations (Windows.Win32.System.Threading) that Eltador.Platform uses;
// the generator is not served here. Layouts follow the Win32 headers (processthreadsapi.h).
using global::System;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Threading
{
    /// <summary>Flags for CreateProcess.</summary>
    [Flags]
    public enum PROCESS_CREATION_FLAGS : uint
    {
        CREATE_NO_WINDOW = 0x08000000,
    }

    /// <summary>The window station, desktop, standard handles and window look of a new process.</summary>
    public unsafe struct STARTUPINFOW
    {
        public uint cb;
        public PWSTR lpReserved;
        public PWSTR lpDesktop;
        public PWSTR lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public ushort wShowWindow;
        public ushort cbReserved2;
        public byte* lpReserved2;
        public HANDLE hStdInput;
        public HANDLE hStdOutput;
        public HANDLE hStdError;
    }

    /// <summary>The handles and ids that CreateProcess returns for the new process and its main thread.</summary>
    public struct PROCESS_INFORMATION
    {
        public HANDLE hProcess;
        public HANDLE hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }
}
