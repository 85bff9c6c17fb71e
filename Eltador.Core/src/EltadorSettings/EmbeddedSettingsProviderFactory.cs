/*
 * Builds EmbeddedSettingsProvider instances for documents over the CAD host's
 * visual-setting-preset storage. Document lookup goes through the base class's
 * GetOrCreateProvider.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.UserAccounts;

namespace Eltador.EltadorSettings
{
    public class EmbeddedSettingsProviderFactory : EmbeddedDataProviderFactoryBase<SettingsData>, IEmbeddedSettingsProviderFactory
    {
        private readonly EmbeddedSettingSerializer _serializer;
        private readonly IChaosAuthenticationManager _authenticationManager;

        public EmbeddedSettingsProviderFactory(ICadEmbeddedData cadEmbeddedData,
            EmbeddedSettingSerializer serializer,
            ILogger logger,
            IChaosAuthenticationManager authenticationManager) : base(cadEmbeddedData.VisualSettingPresets, logger)
        {
            _serializer = serializer;
            _authenticationManager = authenticationManager;
        }

        public IEmbeddedSettingsProvider CreateForDocument(ICadDocument document)
        {
            // The cast relies on providers coming from CreateProvider below, which only builds
            // EmbeddedSettingsProvider.
            return (IEmbeddedSettingsProvider)GetOrCreateProvider(document);
        }

        protected override EmbeddedDataProviderBase<SettingsData> CreateProvider(ICadDocument document)
        {
            // Passes the base class's logger and embedded-data objects along with the serializer
            // and authentication manager.
            return new EmbeddedSettingsProvider(document, _serializer, Logger, EmbeddedDataObjects, _authenticationManager);
        }
    }
}
