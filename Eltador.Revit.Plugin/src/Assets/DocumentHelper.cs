using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Eltador.FileSystem;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.Views;
using System.Linq;
using Autodesk.Revit.DB.Visual;
using Eltador.Localization;
using Color = Autodesk.Revit.DB.Color;

namespace Eltador.Revit.Plugin.Assets
{
    public class DocumentHelper
    {
        private readonly EltadorFamilyPathHelper _familyPathHelper;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly RevitDocuments _revitDocuments;

        public DocumentHelper(EltadorFamilyPathHelper familyPathHelper, IFileSystemProvider fileSystemProvider, RevitDocuments revitDocuments)
        {
            _familyPathHelper = familyPathHelper;
            _fileSystemProvider = fileSystemProvider;
            _revitDocuments = revitDocuments;
        }

        /// <summary>
        /// Creates a new family document from the template with the given name and saves it with a new name. 
        /// If the target document already exists, it will be overwritten and opened.
        /// </summary>
        /// <returns>The new document, so that it can be modified and saved.</returns>
        public Document CreateNewFromFamilyTemplate(Application application, string templateName, string targetName)
        {
            // Document events are suppressed while the temporary family is created, saved and
            // reopened; the finally block always restores them, even on failure.
            _revitDocuments.IsSuppressingEvents = true;
            try
            {
                // This will replace the family version loaded by revit with this one. In turn, the external file reference will point to this temporary document
                if (_familyPathHelper!.TryGetEltadorFamilyTemplateFilePath(templateName, out var path))
                {
                    var newFamilyDocument = application.NewFamilyDocument(path);
                    var filePath = Path.Combine(TempPath.GetTempPath(), targetName + ".rfa");
                    // An earlier file with the same target name is deleted first so SaveAs writes
                    // a fresh copy.
                    if (_fileSystemProvider.Exists(filePath))
                        _fileSystemProvider.Delete(filePath);
                    newFamilyDocument.SaveAs(filePath);
                    // The unsaved template document is closed and the saved file reopened, so the
                    // returned document is bound to the file path in the temp folder.
                    newFamilyDocument.Close();

                    return application.OpenDocumentFile(filePath);
                }

                // A template name with no bundled template file ends in an exception carrying a
                // localised message.
                throw new Exception(global::Eltador.Localization.Revit.Assets_Placement_FamilyNotFoundError_Body);
            }
            finally
            {
                _revitDocuments.IsSuppressingEvents = false;
            }
        }
    }
}
