/*
 * Declares the Win32 and WGL entry points and constants needed to create a temporary OpenGL
 * context and read its vendor, renderer and version strings. Under WGL the order is fixed. First
 * GetDC takes a device context, a pixel format described by PIXELFORMATDESCRIPTOR is chosen and
 * set, and wglCreateContext creates a context that is then made current. Then glGetString is
 * called, the context found through wglGetCurrentDC and wglGetCurrentContext is restored, the new
 * context is deleted and the device context is released.
 */
namespace Eltador.ComputerStats.OpenGL
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The user32, gdi32 and opengl32 functions that DeviceInfo calls to read the default OpenGL
    /// device. Windows only.
    /// </summary>
    internal static class OpenGLNativeMethods
    {
        /// <summary>
        /// Flag bits for dwFlags, combined with bitwise OR; an OpenGL context can only be created
        /// on a format carrying PFD_SUPPORT_OPENGL.
        /// </summary>
        public const uint PFD_DOUBLEBUFFER = 0x00000001;
        public const uint PFD_DRAW_TO_WINDOW = 0x00000004;
        public const uint PFD_SUPPORT_OPENGL = 0x00000020;
        public const byte PFD_TYPE_RGBA = 0;
        public const byte PFD_MAIN_PLANE = 0;

        /// <summary>
        /// Names passed to glGetString.
        /// </summary>
        public const uint GL_VENDOR = 0x1F00;
        public const uint GL_RENDERER = 0x1F01;
        public const uint GL_VERSION = 0x1F02;

        /// <summary>
        /// A class rather than a struct, so with [In] it is passed as a pointer to a copy of its
        /// fields. The field order follows the Win32 structure, which expects nSize to hold its
        /// byte size and nVersion to be 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class PIXELFORMATDESCRIPTOR
        {
            public ushort nSize;
            public ushort nVersion;
            public uint dwFlags;
            public byte iPixelType;
            public byte cColorBits;
            public byte cRedBits;
            public byte cRedShift;
            public byte cGreenBits;
            public byte cGreenShift;
            public byte cBlueBits;
            public byte cBlueShift;
            public byte cAlphaBits;
            public byte cAlphaShift;
            public byte cAccumBits;
            public byte cAccumRedBits;
            public byte cAccumGreenBits;
            public byte cAccumBlueBits;
            public byte cAccumAlphaBits;
            public byte cDepthBits;
            public byte cStencilBits;
            public byte cAuxBuffers;
            public byte iLayerType;
            public byte bReserved;
            public uint dwLayerMask;
            public uint dwVisibleMask;
            public uint dwDamageMask;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a zero or false result failed.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int ChoosePixelFormat(IntPtr hdc, [In] PIXELFORMATDESCRIPTOR ppfd);

        [DllImport("gdi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetPixelFormat(IntPtr hdc, int format, [In] PIXELFORMATDESCRIPTOR ppfd);

        /// <summary>
        /// Returns IntPtr.Zero on failure; SetPixelFormat must already have succeeded on the same
        /// device context.
        /// </summary>
        [DllImport("opengl32.dll", SetLastError = true)]
        public static extern IntPtr wglCreateContext(IntPtr hdc);

        [DllImport("opengl32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool wglDeleteContext(IntPtr hglrc);

        [DllImport("opengl32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool wglMakeCurrent(IntPtr hdc, IntPtr hglrc);

        [DllImport("opengl32.dll")]
        public static extern IntPtr wglGetCurrentDC();

        [DllImport("opengl32.dll")]
        public static extern IntPtr wglGetCurrentContext();

        /// <summary>
        /// Returns a pointer to a driver-owned ANSI string, which is read but never freed, and zero
        /// when no context is current.
        /// </summary>
        [DllImport("opengl32.dll")]
        public static extern IntPtr glGetString(uint name);
    }
}
