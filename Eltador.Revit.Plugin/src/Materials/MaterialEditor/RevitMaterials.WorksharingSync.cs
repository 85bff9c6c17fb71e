using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    public partial class RevitMaterials
    {
        /// <summary>
        /// A sync with central or a reload of the latest version can replace materials without a DocumentChanged
        /// delta for each, so a succeeded one resynchronizes the whole cache of that document.
        /// </summary>
        private void OnDocumentWorksharingSync(Document document, RevitAPIEventStatus status)
        {
            if (status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            SynchronizeAllMaterials(document);
        }
    }
}
