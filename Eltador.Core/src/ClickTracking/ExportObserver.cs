/*
 * Static event hub: OnExportComplete raises ExportComplete with a null sender, and does nothing
 * without subscribers.
 */
using System;

namespace Eltador.ClickTracking
{
    public static class ExportObserver
    {
        public static event EventHandler<ExportUserAction> ExportComplete;
        
        public static void OnExportComplete(ExportUserAction e)
        {
            ExportComplete?.Invoke(null, e);
        }
    }
}
