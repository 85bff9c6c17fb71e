/*
 * Holds a settable handle for the process main window. The constructor assigns nothing, so the
 * handle stays IntPtr.Zero until it is set.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin
{
    public class WindowHandles
    {
        #region Properties

        public System.IntPtr ProcessMainWindowHandle { get; set; }

        #endregion
        #region Construction

        public WindowHandles()
        {
        }

        #endregion
    }
}
