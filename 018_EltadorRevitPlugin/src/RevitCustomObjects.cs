/*
 * Implements the custom-object interface for Revit without any support. Each of the five async
 * operations throws NotSupportedException directly instead of returning a faulted Task, so the
 * exception surfaces at the call itself, before any await. The three events are declared but never
 * raised in this class.
 */
using Eltador.Cad.CustomObjects;
using System.Threading.Tasks;
using System;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin
{
    public class RevitCustomObjects : ICadCustomObjects
    {
        public event EventHandler<AsyncEventArgs> OpenCustomObjectsDialogRequested;
        public event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;
        public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs> SaveNativeObjectAsExternalDocumentRequested;

        public Task PlaceNewObjectAsync(CustomObject data)
        {
            throw new NotSupportedException();
        }

        public Task SetPreviewOfSelectedObjectAsync(CustomObject data)
        {
            throw new NotSupportedException();
        }

        public Task WriteSelectedObjectAsync(CustomObject data)
        {
            throw new NotSupportedException();
        }

        public Task EnterEditToolAsync()
        {
            throw new NotSupportedException();
        }

        public Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filepath)
        {
            throw new NotSupportedException();
        }
    }
}
