/*
 * Settable holder for a process main window handle.
 */
using System;

namespace Eltador.Sketchup.Plugin;

public class WindowHandles
{
    public IntPtr ProcessMainWindowHandle { get; set; }
}
