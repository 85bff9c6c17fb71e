/*
 * Passes the views slot of the CAD embedded data and the logger to the base factory, and builds
 * one EmbeddedEltadorViewsSerializer around the injected serializer, shared by every provider.
 * CreateForDocument goes through the base GetOrCreateProvider, whose new providers come from
 * CreateProvider.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// Gives out one view data provider per document for the views storage of the embedded data.
    /// </summary>
    public class EmbeddedEltadorViewsProviderFactory : EmbeddedDataProviderFactoryBase<EltadorViewData>, IEmbeddedEltadorViewsProviderFactory
    {
        private readonly EmbeddedEltadorViewsSerializer _serializer;

        public EmbeddedEltadorViewsProviderFactory(ICadEmbeddedData cadEmbeddedData,
            IEltadorViewsSerializer serializer,
            ILogger logger) : base(cadEmbeddedData.EltadorViews, logger)
        {
            _serializer = new EmbeddedEltadorViewsSerializer(serializer);
        }

        public IEmbeddedEltadorViewsProvider CreateForDocument(ICadDocument document)
        {
            // The cast relies on every provider coming from CreateProvider below.
            return (IEmbeddedEltadorViewsProvider)GetOrCreateProvider(document);
        }

        protected override EmbeddedDataProviderBase<EltadorViewData> CreateProvider(ICadDocument document)
        {
            return new EmbeddedEltadorViewsProvider(document, _serializer, Logger, EmbeddedDataObjects);
        }
    }
}
