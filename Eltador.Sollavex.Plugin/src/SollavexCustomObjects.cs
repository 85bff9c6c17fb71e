/*
 * Implements the custom-objects contract with no behavior: each of the five operations throws
 * NotSupportedException, and nothing in this class raises any of the three events.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// This is a stub implementation for the CustomObjects feature.
    /// </summary>
    public class SollavexCustomObjects : ICadCustomObjects
    {
        /// <inheritdoc />
        public event EventHandler<AsyncEventArgs> OpenCustomObjectsDialogRequested;

        /// <inheritdoc />
        public event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;
        
        /// <inheritdoc />
        public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs> SaveNativeObjectAsExternalDocumentRequested;

        /// <inheritdoc />
        public Task PlaceNewObjectAsync(CustomObject data)
        {
            // These methods are not async, so the exception is thrown at the call itself instead
            // of being stored in a returned Task; a caller that only inspects a Task never
            // receives one.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task SetPreviewOfSelectedObjectAsync(CustomObject data)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task WriteSelectedObjectAsync(CustomObject data)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task EnterEditToolAsync()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filepath)
        {
            throw new NotSupportedException();
        }
    }
}
