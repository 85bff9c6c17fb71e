/*
 * Reads the OpenGL vendor, renderer and version strings of the default device. It creates a hidden
 * window, gives the window's device context an OpenGL pixel format, and briefly makes a fresh
 * rendering context current. Native resources are released in reverse order of creation, and
 * whichever context was current before is restored. A failed step yields null rather than partial
 * data, and the string form catches every exception.
 */
namespace Eltador.ComputerStats.OpenGL
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;

    public class DeviceInfo
    {
        public string Vendor { get; private set; }
        public string Renderer { get; private set; }
        public string Version { get; private set; }

        public override string ToString()
        {
            // Null parts print as empty text between the separators.
            return Vendor + " | " + Renderer + " | " + Version;
        }

        public static string GetDefaultDeviceInfo()
        {
            try
            {
                // Returns null both when no device could be queried and when any step throws.
                return GetDefaultDevice()?.ToString();
            }
            catch
            {
                return null;
            }
        }

        public static DeviceInfo GetDefaultDevice()
        {
            // The window exists only to supply a handle and a device context; leaving this block
            // disposes it after the device context has been released.
            using (var hwndSource = new HwndSource(new HwndSourceParameters()))
            {
                var hwnd = hwndSource.Handle;
                if (hwnd == IntPtr.Zero)
                {
                    return null;
                }

                var hdc = OpenGLNativeMethods.GetDC(hwnd);
                if (hdc == IntPtr.Zero)
                {
                    return null;
                }

                try
                {
                    return GetDefaultDevice(hdc);
                }
                finally
                {
                    // Releases the device context even when the query throws, and before the
                    // window is disposed.
                    OpenGLNativeMethods.ReleaseDC(hwnd, hdc);
                }
            }
        }

        private static DeviceInfo GetDefaultDevice(IntPtr hdc)
        {
            // Requests a double-buffered RGBA window format with 32 colour, 24 depth and 8 stencil
            // bits; nSize carries the struct's marshalled size, as the pixel format API expects.
            var pixelFormatDescriptor = new OpenGLNativeMethods.PIXELFORMATDESCRIPTOR
            {
                nSize = (ushort)Marshal.SizeOf<OpenGLNativeMethods.PIXELFORMATDESCRIPTOR>(),
                nVersion = 1,
                dwFlags = 
                    OpenGLNativeMethods.PFD_DRAW_TO_WINDOW | 
                    OpenGLNativeMethods.PFD_SUPPORT_OPENGL |
                    OpenGLNativeMethods.PFD_DOUBLEBUFFER,
                iPixelType = OpenGLNativeMethods.PFD_TYPE_RGBA,
                cColorBits = 32,
                cDepthBits = 24,
                cStencilBits = 8,
                iLayerType = OpenGLNativeMethods.PFD_MAIN_PLANE
            };

            // ChoosePixelFormat returns 0 when no format matches; the chosen format is then bound
            // to the device context, which has to happen before a rendering context can be created
            // on it.
            var pixelFormat = OpenGLNativeMethods.ChoosePixelFormat(hdc, pixelFormatDescriptor);
            if (pixelFormat == 0)
            {
                return null;
            }

            if (!OpenGLNativeMethods.SetPixelFormat(hdc, pixelFormat, pixelFormatDescriptor))
            {
                return null;
            }

            // The context is created before the previous one is saved, so a failure here leaves
            // nothing to restore.
            var context = OpenGLNativeMethods.wglCreateContext(hdc);
            if (context == IntPtr.Zero)
            {
                return null;
            }

            // Saves the thread's current device context and rendering context so the finally block
            // can put them back, even if none was current.
            var oldHdc = OpenGLNativeMethods.wglGetCurrentDC();
            var oldContext = OpenGLNativeMethods.wglGetCurrentContext();
            try
            {
                if (!OpenGLNativeMethods.wglMakeCurrent(hdc, context))
                {
                    return null;
                }

                // glGetString works only with a current context, which is why wglMakeCurrent has
                // to succeed first.
                var vendor = Marshal.PtrToStringAnsi(OpenGLNativeMethods.glGetString(
                    OpenGLNativeMethods.GL_VENDOR));

                var renderer = Marshal.PtrToStringAnsi(OpenGLNativeMethods.glGetString(
                    OpenGLNativeMethods.GL_RENDERER));

                var version = Marshal.PtrToStringAnsi(OpenGLNativeMethods.glGetString(
                    OpenGLNativeMethods.GL_VERSION));

                return new DeviceInfo
                {
                    Vendor = vendor,
                    Renderer = renderer,
                    Version = version
                };
            }
            finally
            {
                // Restoring the old context first makes the new one no longer current before it is
                // deleted, on both success and failure.
                OpenGLNativeMethods.wglMakeCurrent(oldHdc, oldContext);
                OpenGLNativeMethods.wglDeleteContext(context);
            }
        }
    }
}
