using Autodesk.Revit.DB;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin
{
    /// <inheritdoc />
    public class RevitDocument : ICadDocument
    {
        /// <inheritdoc />
        public string Name
        {
            get; private set;
        }

        /// <inheritdoc />
        public string? Filepath
        {
            get; private set;
        }

        /// <inheritdoc />
        public bool SupportsEmbeddedData
        {
            // SupportsEmbeddedData is set once, because a document's family status does not change
            // while it is open.
            get;
        }

        /// <inheritdoc />
        public bool IsAccessible => true;

        /// <inheritdoc />
        public bool IsClosed => !Document.IsValidObject;

        /// <summary>
        /// The Revit document.
        /// </summary>
        public Document Document { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitDocument"/> class.
        /// </summary>
        /// <param name="document">Revit document.</param>
        public RevitDocument(Document document)
        {
            Document = document;

            // Title and path can change after Save As, so UpdateProperties is public and can
            // refresh them later.
            UpdateProperties();

            // Autodesk documentation:
            // "An exception is thrown if this method is called in a family document."
            // Therefore, provide a flag that specifies this behavior.
            // https://www.revitapidocs.com/2017/fe123d6c-ac63-4c60-98f1-8b22e069d855.htm
            SupportsEmbeddedData = !Document.IsFamilyDocument;
        }

        /// <summary>
        /// Updates Eltador's record about the document's properties.
        /// </summary>
        public void UpdateProperties()
        {
            Name = Document.Title;
            Filepath = Document.PathName;
        }

        /// <summary>
        /// Throws an <see cref="DocumentClosedException"/> if the 
        /// document was closed and is no longer accessible.
        /// </summary>
        public void VerifyAccess()
        {
            // A document that Revit has closed becomes an invalid object, and that is what
            // IsClosed checks.
            if (IsClosed)
                throw new DocumentClosedException(this);
        }
    }
}
