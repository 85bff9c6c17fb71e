using Eltador.Cad.Documents;

namespace Eltador.Gui.Commands
{
    public partial class OpenMaterialEditorBaseCommand<T>
    {
        /// <summary>
        /// Availability is checked again whenever the active document changes.
        /// </summary>
        public OpenMaterialEditorBaseCommand(ICadDocuments documents)
        {
            _documents = documents;
            _documents.ActiveDocumentChanged += SetAvailability;
        }
    }
}
