/*
 * Creates one provider per CAD document on first request and caches it. It fills the provider's
 * name cache at creation and refreshes it whenever the storage object reports modified data for
 * that document. Only entries stored under the empty scope are passed to providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Eltador
{
    public abstract class EmbeddedDataProviderFactoryBase<TPayload>
    {
        [NotNull]
        protected Eltador.Cad.EmbeddedData.ICadEmbeddedDataObjects EmbeddedDataObjects { get; }

        [NotNull]
        protected ILogger Logger { get; }

        private readonly Dictionary<Eltador.Cad.Documents.ICadDocument, EmbeddedDataProviderBase<TPayload>> _cachedProviders =
            new Dictionary<Eltador.Cad.Documents.ICadDocument, EmbeddedDataProviderBase<TPayload>>();

        protected EmbeddedDataProviderFactoryBase([NotNull] Eltador.Cad.EmbeddedData.ICadEmbeddedDataObjects embeddedDataObjects,
                                                  [NotNull] ILogger logger)
        {
            EmbeddedDataObjects = embeddedDataObjects;
            EmbeddedDataObjects.DataObjectsModified += OnDataObjectsModified;
            Logger = logger;
        }

        private void OnDataObjectsModified(object sender, Cad.EmbeddedData.DataObjectsModifiedEventArgs e)
        {
            // Modifications to documents without a cached provider are ignored. Such a provider
            // reads current data when it is later created.
            if (_cachedProviders.TryGetValue(e.Document, out EmbeddedDataProviderBase<TPayload> provider))
            {
                provider.Update(GetAllData(e.Document));
            }
        }

        private Dictionary<Guid, string> GetAllData(Eltador.Cad.Documents.ICadDocument document)
        {
            // ToDictionary throws if two empty-scope entries share an id.
            return EmbeddedDataObjects.GetAllStoredData(document).Where(x => x.Identifier.Scope == string.Empty).ToDictionary(x => x.Identifier.Id, x => x.Data);
        }

        protected EmbeddedDataProviderBase<TPayload> GetOrCreateProvider(Eltador.Cad.Documents.ICadDocument document)
        {
            // Providers are looked up with the document's own Equals and GetHashCode.
            if (!_cachedProviders.TryGetValue(document, out EmbeddedDataProviderBase<TPayload> provider))
            {
                provider = CreateProvider(document);
                // Update runs before Add, so if loading the data throws, nothing is cached and the
                // next call tries again.
                provider.Update(GetAllData(document));
                _cachedProviders.Add(document, provider);
            }

            return provider;
        }

        protected abstract EmbeddedDataProviderBase<TPayload> CreateProvider(Eltador.Cad.Documents.ICadDocument document);
    }
}
