/*
 * Wraps kernel32 console calls for logging output. OpenConsole creates a console and routes
 * Console output to it through a code page 437 writer, EnableColorsViaEscapeSequences turns on
 * ANSI escape handling for standard output, and ConsoleWindowHandle exposes the console window.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace Eltador.Logging
{
    //https://stackoverflow.com/questions/1804183/how-do-i-make-colored-text-work-in-the-visual-studio-output-window

    public static class ConsoleNativeMethods
    {
        [DllImport("kernel32.dll",
            SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr GetStdHandle(Int32 nStdHandle);

        [DllImport("kernel32.dll",
            SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        static extern int AllocConsole();

        [DllImport("kernel32.dll",
            SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        static extern int GetConsoleWindow();

        [DllImport("kernel32.dll",
            SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        public static extern void FreeConsole();

        private const int StdOutputHandle = -11;
        private const int MyCodePage = 437;

        public static void OpenConsole()
        {
            AllocConsole();
            IntPtr stdHandle = GetStdHandle(StdOutputHandle);
            // Passing true as ownsHandle makes the SafeFileHandle close the console's output
            // handle when it is disposed or finalized.
            SafeFileHandle safeFileHandle = new SafeFileHandle(stdHandle, true);
            FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Write);
            Encoding encoding = Encoding.GetEncoding(MyCodePage);
            StreamWriter standardOutput = new StreamWriter(fileStream, encoding);
            // AutoFlush sends each write straight to the console instead of holding it in the
            // writer's buffer, and after Console.SetOut every Console.Write goes through this
            // writer.
            standardOutput.AutoFlush = true;
            Console.SetOut(standardOutput);
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);

        private const uint EnableVirtualTerminalProcessing = 0x0004;

        public static bool EnableColorsViaEscapeSequences()
        {
            //http://msdn.microsoft.com/library/windows/desktop/ms683231%28v=vs.85%29.aspx
            const int STD_OUTPUT_HANDLE = -11;
            var iStdOut = GetStdHandle(STD_OUTPUT_HANDLE);
            // Enable ANSI color
            uint consoleMode;
            // GetConsoleMode fails when standard output is not a console, e.g. redirected to a
            // file, so color support is reported as unavailable without changing anything.
            if (!GetConsoleMode(iStdOut, out consoleMode))
            {
                return false;
            }
            // The OR keeps every existing mode flag and adds only virtual terminal processing; the
            // success of SetConsoleMode becomes the result.
            consoleMode = consoleMode | EnableVirtualTerminalProcessing;
            return SetConsoleMode(iStdOut, consoleMode);
        }

        public static IntPtr ConsoleWindowHandle
        {
            // GetConsoleWindow gives zero when the process has no console, which becomes
            // IntPtr.Zero.
            get { return new IntPtr(GetConsoleWindow()); }
        }
    }
}
