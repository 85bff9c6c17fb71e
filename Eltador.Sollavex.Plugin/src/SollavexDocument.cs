/*
 * Wraps one document model from the host's document API as an ICadDocument. Name, Filepath and
 * IsAccessible read the current Document model, which the document tracker swaps on rename or
 * access change. GetRefreshedState asks the API afresh, and VerifyAccess turns that answer into
 * exceptions.
 */
using System.IO;
using System.Linq;
using Eltador.Cad.Documents;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Document = Eltador.Sollavex.Plugin.Models.Document;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexDocument : ISollavexDocument, ICadDocument
    {
        private readonly IWrappedDocumentApi _documentApi;

        public Document Document { get; set; }


        public SollavexDocument(Document document, IWrappedDocumentApi documentApi)
        {
            _documentApi = documentApi;
            Document = document;
        }

        /// <inheritdoc />
        public string Name => Path.GetFileNameWithoutExtension(Document.Filepath);

        /// <inheritdoc />
        public string Filepath
        {
            get
            {
                // A path without an extension, such as "Drawing1", yields null here, while Name
                // still returns "Drawing1".
                if (!Path.HasExtension(Document.Filepath)) { return null; }

                return Document.Filepath;
            }
        }

        /// <inheritdoc />
        public bool SupportsEmbeddedData => true;

        /// <inheritdoc />
        public bool IsAccessible => Document.IsActive;

        public bool IsClosed { get; private set; }

        /// <inheritdoc />
        public void Close()
        {
            IsClosed = true;
        }

        public (bool IsClosed, bool IsActive) GetRefreshedState()
        {
            var documents = _documentApi.GetAllDocuments();
            // All is true on an empty list, so when the API reports no documents this one counts
            // as closed.
            var isClosed = documents.All(d => Document.Id != d.Id);
            // The short-circuit keeps First from running when the id is missing, where it would
            // throw.
            var isActive = !isClosed && documents.First(d => Document.Id == d.Id).IsActive;
            return (isClosed, isActive);
        }

        public void VerifyAccess()
        {
            var (isClosed, isActive) = GetRefreshedState();

            // Closed is checked first, so a closed document raises DocumentClosedException rather
            // than the inaccessible one.
            if (isClosed) { throw new DocumentClosedException(this); }
            if (!isActive) { throw new DocumentInaccessibleException(this); }
        }
    }
}
