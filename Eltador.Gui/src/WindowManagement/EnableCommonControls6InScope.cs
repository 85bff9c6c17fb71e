using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Activates version 6 of the Windows common controls (needed by task dialogs) for the calling
    /// thread until disposed, using the manifest that Windows ships in shell32.dll. Does nothing
    /// where it cannot be had.
    /// </summary>
    public sealed class EnableCommonControls6InScope : IDisposable
    {
        private const uint ActCtxFlagResourceNameValid = 0x008;
        private const uint ActCtxFlagAssemblyDirectoryValid = 0x004;
        private const int ShellManifestResourceId = 124;

        private static readonly IntPtr InvalidHandle = new IntPtr(-1);

        private IntPtr _context = InvalidHandle;
        private IntPtr _cookie;

        public EnableCommonControls6InScope()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            string systemDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            var actCtx = new ActCtx
            {
                cbSize = Marshal.SizeOf<ActCtx>(),
                lpSource = Path.Combine(systemDirectory, "shell32.dll"),
                lpAssemblyDirectory = systemDirectory,
                lpResourceName = new IntPtr(ShellManifestResourceId),
                dwFlags = ActCtxFlagResourceNameValid | ActCtxFlagAssemblyDirectoryValid
            };
            _context = CreateActCtx(ref actCtx);
            if (_context != InvalidHandle && !ActivateActCtx(_context, out _cookie))
            {
                ReleaseActCtx(_context);
                _context = InvalidHandle;
            }
        }

        public void Dispose()
        {
            if (_context == InvalidHandle)
            {
                return;
            }
            DeactivateActCtx(0, _cookie);
            ReleaseActCtx(_context);
            _context = InvalidHandle;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ActCtx
        {
            public int cbSize;
            public uint dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            public IntPtr lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "CreateActCtxW")]
        private static extern IntPtr CreateActCtx(ref ActCtx actctx);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeactivateActCtx(uint dwFlags, IntPtr lpCookie);

        [DllImport("kernel32.dll")]
        private static extern void ReleaseActCtx(IntPtr hActCtx);
    }
}
