using System;
using System.Linq;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.EltadorViews
{
    /// <summary>
    /// View data of one document, one entry per view, found by the view's name.
    /// </summary>
    public class EmbeddedEltadorViewsProvider : EmbeddedDataProviderBase<EltadorViewData>, IEmbeddedEltadorViewsProvider
    {
        public EmbeddedEltadorViewsProvider(ICadDocument document,
            IEmbeddedDataSerializer<EltadorViewData> serializer,
            ILogger logger,
            ICadEmbeddedDataObjects strategy)
            : base(document, serializer, logger, strategy)
        {
        }

        public bool TryGetViewData(string viewName, out EltadorViewData viewData)
        {
            var metadata = AllMetadata.FirstOrDefault(m => m.Name == viewName);
            if (metadata != null && TryGetPayload(metadata.Id, out var embeddedData))
            {
                viewData = embeddedData.Payload;
                return true;
            }

            viewData = null;
            return false;
        }

        /// <summary>
        /// A view without stored data gets a new id and data that only references the view; nothing
        /// is stored until SetAsync.
        /// </summary>
        public (Guid, EmbeddedData<EltadorViewData>) GetOrCreateEmbeddedData(string viewName)
        {
            var metadata = AllMetadata.FirstOrDefault(m => m.Name == viewName);
            if (metadata != null && TryGetPayload(metadata.Id, out var embeddedData))
            {
                return (metadata.Id, embeddedData);
            }

            var viewData = new EltadorViewData { ViewReference = new ViewReference { Name = viewName } };
            return (Guid.NewGuid(), new EmbeddedData<EltadorViewData>(viewName, viewData));
        }
    }
}
