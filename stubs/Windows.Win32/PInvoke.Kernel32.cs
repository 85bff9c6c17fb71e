// Stands in for the CsWin32-generated PInvoke members (kernel32) that Eltador.Platform and Eltador call;
// the generator is not served here. Each friendly overload forwards to the exported kernel32 function, so they
// work on Windows only; elsewhere a call fails to load kernel32.
using global::System;
using global::System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Windows.Win32.Foundation;
using Windows.Win32.System.Console;
using Windows.Win32.System.Diagnostics.Debug;
using Windows.Win32.System.Threading;

namespace Windows.Win32
{
    public static unsafe partial class PInvoke
    {
        private const string Kernel32 = "kernel32.dll";

        /// <summary>
        /// Creates a process. <paramref name="lpCommandLine"/> must end with a zero char; CreateProcessW may write
        /// into it. The security attributes and the environment are passed as pointers (null for the defaults).
        /// </summary>
        public static BOOL CreateProcess(string lpApplicationName, ref Span<char> lpCommandLine,
            void* lpProcessAttributes, void* lpThreadAttributes, BOOL bInheritHandles,
            PROCESS_CREATION_FLAGS dwCreationFlags, void* lpEnvironment, string lpCurrentDirectory,
            in STARTUPINFOW lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation)
        {
            lpProcessInformation = default;
            fixed (char* applicationName = lpApplicationName)
            fixed (char* commandLine = lpCommandLine)
            fixed (char* currentDirectory = lpCurrentDirectory)
            fixed (STARTUPINFOW* startupInfo = &lpStartupInfo)
            fixed (PROCESS_INFORMATION* processInformation = &lpProcessInformation)
            {
                return CreateProcessW(applicationName, commandLine, lpProcessAttributes, lpThreadAttributes,
                    bInheritHandles, (uint)dwCreationFlags, lpEnvironment, currentDirectory, startupInfo,
                    processInformation);
            }
        }

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        private static extern BOOL CreateProcessW(char* lpApplicationName, char* lpCommandLine,
            void* lpProcessAttributes, void* lpThreadAttributes, BOOL bInheritHandles, uint dwCreationFlags,
            void* lpEnvironment, char* lpCurrentDirectory, STARTUPINFOW* lpStartupInfo,
            PROCESS_INFORMATION* lpProcessInformation);

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL CloseHandle(HANDLE hObject);

        /// <summary>
        /// Formats a message text. With FORMAT_MESSAGE_ALLOCATE_BUFFER, <paramref name="lpBuffer"/> points at the
        /// variable that receives the address of the allocated text (freed with LocalFree).
        /// </summary>
        [DllImport(Kernel32, EntryPoint = "FormatMessageW", ExactSpelling = true, SetLastError = true)]
        public static extern uint FormatMessage(FORMAT_MESSAGE_OPTIONS dwFlags, void* lpSource, uint dwMessageId,
            uint dwLanguageId, PWSTR lpBuffer, uint nSize, void* Arguments);

        [DllImport(Kernel32, EntryPoint = "GetModuleHandleW", ExactSpelling = true, SetLastError = true)]
        public static extern HINSTANCE GetModuleHandle(PCWSTR lpModuleName);

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL AllocConsole();

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL FreeConsole();

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL SetConsoleOutputCP(uint wCodePageID);

        [DllImport(Kernel32, ExactSpelling = true)]
        public static extern HWND GetConsoleWindow();

        /// <summary>
        /// The standard device's handle, wrapped without ownership: disposing the wrapper leaves the handle open.
        /// </summary>
        public static SafeFileHandle GetStdHandle_SafeHandle(STD_HANDLE nStdHandle)
        {
            return new SafeFileHandle(GetStdHandle(nStdHandle), ownsHandle: false);
        }

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        private static extern nint GetStdHandle(STD_HANDLE nStdHandle);

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL GetConsoleMode(SafeHandle hConsoleHandle, out CONSOLE_MODE lpMode);

        [DllImport(Kernel32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL SetConsoleMode(SafeHandle hConsoleHandle, CONSOLE_MODE dwMode);
    }
}
