/*
 * Creates a new family document from a named family template and returns it opened from a
 * temporary .rfa file. The family path helper resolves the template to a file path. The new family
 * is then saved under the temp folder with the target name, closed, and reopened from disk. The
 * temp file is added to the deletion queue.
 */
using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Eltador.FileSystem;
using Eltador.Revit.Plugin.Protocol.Logging;
using Eltador.Revit.Plugin.Protocol.Tracking;
using Eltador.Revit.Plugin.ExtensionMethods;
using Eltador.Revit.Plugin.FamilyService;
using Eltador.Revit.Plugin.Logging;
using Eltador.Localization;
using Eltador.FileSystem.Protocol;

namespace Eltador.Revit.Plugin.EltadorAssets
{
    public class DocumentHelper
    {
        private readonly EltadorFamilyPathHelper _familyPathHelper;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IDeletionQueue _deletionQueue;

        public DocumentHelper(EltadorFamilyPathHelper familyPathHelper, IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue)
        {
            _familyPathHelper = familyPathHelper;
            _fileSystemProvider = fileSystemProvider;
            _deletionQueue = deletionQueue;
        }

        /// <summary>
        /// Throws with the localized family-not-found message when the template name can't be
        /// resolved to a file path.
        /// </summary>
        public Document CreateNewFromFamilyTemplate(Application application, string templateName, string targetName)
        {
            if (_familyPathHelper.TryGetEltadorFamilyTemplateFilePath(templateName, out string familyFilePath))
            {
                Document family = application.NewFamilyDocument(familyFilePath);
                string path = Path.Combine(TempPath.GetTempPath(), $"{targetName}.rfa");
                // A leftover file with the same target name is deleted first, so SaveAs doesn't
                // meet an existing file at that path.
                if (_fileSystemProvider.Exists(path))
                {
                    _fileSystemProvider.Delete(path);
                }

                family.SaveAs(path);
                // The in-memory family is closed and the saved file reopened, so the returned
                // document is backed by the temp path.
                family.Close();
                var document = application.OpenDocumentFile(path);
                _deletionQueue.AddFileDeletion(path);
                return document;
            }

            throw new Exception(Eltador.Localization.Revit.Assets_Placement_FamilyNotFoundError_Body);
        }
    }
}
