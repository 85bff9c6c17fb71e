/*
 * The entry point hands control to Runner, which currently runs only the Visual C++
 * redistributable check-and-install. The two exception types let callers tell a failed download
 * apart from a failed installation.
 */
using System;
using Microsoft.Win32;

namespace DependencyInstaller
{
    internal static class Program
    {
        private static void Main()
        {
            Runner.Run();
        }
    }

    public static class Runner
    {
        public static void Run()
        {
            VisualCppRedistributable15Installer.Run();
        }
    }

    /// <summary>
    /// Carries the original download error as its inner exception.
    /// </summary>
    public class DependencyDownloadFailedException : Exception
    {
        public DependencyDownloadFailedException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    public class DependencyInstallFailedException : Exception
    {
        public DependencyInstallFailedException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
