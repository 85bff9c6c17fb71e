using Eltador.Cad.Documents;

namespace Eltador.Cad.CustomObjects
{
    /// <summary>
    /// Provides data for the <see cref="ICadCustomObjects.SaveNativeObjectAsExternalDocumentRequested" /> event.
    /// </summary>
    public sealed class SaveNativeObjectAsExternalDocumentRequestEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the document which holds the native object.
        /// </summary>
        public required ICadDocument Document { get; init; }

        /// <summary>
        /// Gets the CAD's id of the native object to save.
        /// </summary>
        public required string NativeObjectId { get; init; }

        /// <summary>
        /// Gets a suggested name for the external document.
        /// </summary>
        public string NameHint { get; init; }
    }
}
