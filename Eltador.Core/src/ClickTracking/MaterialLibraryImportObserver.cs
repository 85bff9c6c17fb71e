/*
 * Static event hub for material library imports: OnMaterialImportComplete raises
 * MaterialImportComplete with a null sender and does nothing without handlers.
 */
using System;

namespace Eltador.ClickTracking
{
    public static class MaterialLibraryImportObserver
    {
        public static event EventHandler<MaterialLibraryImportUserAction> MaterialImportComplete;
        
        public static void OnMaterialImportComplete(MaterialLibraryImportUserAction e)
        {
            MaterialImportComplete?.Invoke(null, e);
        }
    }
}
