using Eltador.Cad.Documents;

namespace Eltador.Cad.EmbeddedData
{
    /// <summary>
    /// Provides data for the <see cref="ICadEmbeddedDataObjects.DataObjectsModified" /> event.
    /// </summary>
    public sealed class DataObjectsModifiedEventArgs : AsyncEventArgs
    {
        public DataObjectsModifiedEventArgs(ICadDocument document, DataObject[] added, DataObject[] modified, DataObjectIdentifier[] removed)
        {
            Document = document;
            Added = added;
            Modified = modified;
            Removed = removed;
        }

        /// <summary>
        /// Gets the document whose embedded data has changed.
        /// </summary>
        public ICadDocument Document { get; }

        /// <summary>
        /// Gets the data objects which are new in the document.
        /// </summary>
        public DataObject[] Added { get; }

        /// <summary>
        /// Gets the data objects whose data has changed.
        /// </summary>
        public DataObject[] Modified { get; }

        /// <summary>
        /// Gets the identifiers of the data objects which were removed.
        /// </summary>
        public DataObjectIdentifier[] Removed { get; }
    }
}
