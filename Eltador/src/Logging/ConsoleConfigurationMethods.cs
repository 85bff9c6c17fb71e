/*
 * Gives a Windows process its own console on demand and sends Console output to it as UTF-8. It
 * can also detach the process from that console, adjust the output console's mode, and tell
 * whether a console window exists. Call OpenConsole before writing to Console; FreeConsole
 * detaches the process again.
 */
namespace Eltador.Logging
{
    using System;
    using System.IO;
    using System.Runtime.Versioning;
    using Windows.Win32;
    using Windows.Win32.System.Console;

    public static class ConsoleConfigurationMethods
    {
        public const string OpenCadDebugConsoleEnvironmentVariable = "ELTADOR_OPEN_CAD_DEBUG_CONSOLE";

        [SupportedOSPlatform("windows")]
        public static void OpenConsole()
        {
            // Only the exact string "1" opens a console; an unset variable, "true" or "0" all
            // return here.
            var shouldOpen = Environment.GetEnvironmentVariable(OpenCadDebugConsoleEnvironmentVariable) == "1";
            if (!shouldOpen)
            {
                return;
            }

            var encoding = System.Text.Encoding.UTF8;
            PInvoke.AllocConsole();
            PInvoke.SetConsoleOutputCP((uint)encoding.CodePage);
            // Console.Out is rebuilt over the standard output handle of the newly allocated
            // console, using the same UTF-8 encoding as the code page just set. Without this,
            // Console writes would not reach the new window. AutoFlush makes each write appear at
            // once.
            Console.SetOut(new StreamWriter(
                new FileStream(
                    PInvoke.GetStdHandle_SafeHandle(STD_HANDLE.STD_OUTPUT_HANDLE),
                    FileAccess.Write),
                encoding)
            {
                AutoFlush = true,
            });
        }

        [SupportedOSPlatform("windows")]
        public static void FreeConsole()
        {
            PInvoke.FreeConsole();
        }

        /// <summary>
        /// Allows the usage of colors via VS / VSCode input terminal using ANSI escape sequences (see console call in material import).
        /// </summary>
        /// <returns>whether or not the operation succeeded</returns>
        [SupportedOSPlatform("windows")]
        public static bool EnableColorsViaEscapeSequences()
        {
            var handle = PInvoke.GetStdHandle_SafeHandle(STD_HANDLE.STD_OUTPUT_HANDLE);
            // The current mode is read first so that the flag is added to the existing bits rather
            // than replacing them. False is returned if either the read or the write fails, for
            // example when standard output is not a console.
            if (!PInvoke.GetConsoleMode(handle, out var mode))
            {
                return false;
            }

            if (!PInvoke.SetConsoleMode(handle, mode | CONSOLE_MODE.ENABLE_ECHO_INPUT))
            {
                return false;
            }

            return true;
        }

        public static bool HasConsoleWindow()
        {
            // A zero handle means the process has no console attached.
            return PInvoke.GetConsoleWindow() != IntPtr.Zero;
        }
    }
}
