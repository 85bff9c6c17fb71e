/*
 * Satisfies the custom-object interface for Revit without supporting any of it. Each of the five
 * operations throws NotSupportedException, and the three events are declared but never raised in
 * this class, so their subscribers are never called from here.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin
{
    public class RevitCustomObjects : ICadCustomObjects
    {
        public event EventHandler<AsyncEventArgs>? OpenCustomObjectsDialogRequested;
        public event EventHandler<SelectedObjectChangedEventArgs>? SelectedObjectChanged;
        public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs>? SaveNativeObjectAsExternalDocumentRequested;
        
        /// <summary>
        /// The methods are not async, so the exception is thrown at the moment of the call instead
        /// of being returned in a faulted Task. Callers therefore need to catch it around the call
        /// itself, not only around the await.
        /// </summary>
        public Task PlaceNewObjectAsync(CustomObject data) => throw new NotSupportedException();

        public Task SetPreviewOfSelectedObjectAsync(CustomObject data) => throw new NotSupportedException();

        public Task WriteSelectedObjectAsync(CustomObject data) => throw new NotSupportedException();

        public Task EnterEditToolAsync() => throw new NotSupportedException();

        public Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filepath) => throw new NotSupportedException();
    }
}
