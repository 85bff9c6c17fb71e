/*
 * Handles the CAD layer's request to save a native object as an external document. The user picks
 * a target file, then the save runs asynchronously and the command reports completion.
 */
using System.Threading.Tasks;
using Eltador.Cad.CustomObjects;
using Eltador.Commands;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    public class SaveNativeObjectAsExternalDocumentCommand : CommandObserver
    {
        private readonly ICadCustomObjects _customObjects;
        private readonly ExternalDocumentSelector _externalDocumentSelector;

        public SaveNativeObjectAsExternalDocumentCommand(
            ICadCustomObjects customObjects,
            ExternalDocumentSelector externalDocumentSelector)
        {
            _customObjects = customObjects;
            _externalDocumentSelector = externalDocumentSelector;

            // The running save task is handed to the event args through AddAwaitedTask rather than
            // being discarded.
            customObjects.SaveNativeObjectAsExternalDocumentRequested += (_, e) =>
                e.AddAwaitedTask(ExecuteCommandAsync(e));
        }

        private async Task ExecuteCommandAsync(SaveNativeObjectAsExternalDocumentRequestEventArgs e)
        {
            // When no file is selected, nothing is saved and OnCommandExecuted is not called.
            if (this._externalDocumentSelector.TrySelectExternalDocumentWriteFile(
                    e.NameHint,
                    out var selection))
            {
                await _customObjects.SaveNativeObjectAsExternalDocumentAsync(
                    e.Document,
                    e.NativeObjectId,
                    selection);
                OnCommandExecuted(null);
            }
        }
    }
}
