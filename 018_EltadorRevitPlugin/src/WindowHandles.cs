/*
 * Holds the process main window handle as a settable property.
 */
using System;
using Autodesk.Revit.Exceptions;

namespace Eltador.Revit.Plugin
{
    public class WindowHandles
    {
        public IntPtr ProcessMainWindowHandle { get; set; }
    }
}
