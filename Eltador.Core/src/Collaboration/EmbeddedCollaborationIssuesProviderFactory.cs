/*
 * Creates the embedded issues provider for a document, handing the base class the
 * collaboration-issues embedded data and passing the shared serializer, logger and embedded data
 * objects to each provider.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Collaboration
{
    public class EmbeddedCollaborationIssuesProviderFactory
        : EmbeddedDataProviderFactoryBase<EmbeddedIssuesData>, IEmbeddedCollaborationIssuesProviderFactory
    {
        private readonly CollaborationIssuesSerializer _serializer;

        public EmbeddedCollaborationIssuesProviderFactory(
            ICadEmbeddedData cadEmbeddedData,
            CollaborationIssuesSerializer serializer,
            ILogger logger
            ) : base(cadEmbeddedData.CollaborationIssues, logger)
        {
            _serializer = serializer;
        }

        public IEmbeddedCollaborationIssuesProvider CreateForDocument(ICadDocument document)
        {
            // The cast holds because CreateProvider below returns an
            // EmbeddedCollaborationIssuesProvider.
            return (IEmbeddedCollaborationIssuesProvider)GetOrCreateProvider(document);
        }

        protected override EmbeddedDataProviderBase<EmbeddedIssuesData> CreateProvider(ICadDocument document)
        {
            return new EmbeddedCollaborationIssuesProvider(document, _serializer, Logger, EmbeddedDataObjects);
        }
    }
}
