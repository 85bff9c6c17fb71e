/*
 * Builds the five embedded-data stores the plugin exposes, each an ArchicadEmbeddedDataObjects
 * resolved from the Unity container with its own EmbeddedDataObjectConfiguration. The
 * configurations differ only in key prefix, and since none of the five prefixes starts with
 * another, the stores split the host's stored-data keys into disjoint sets.
 */
namespace Eltador.Archicad.Plugin
{
    public class ArchicadEmbeddedData : ICadEmbeddedData
    {
        #region Construction

        public ArchicadEmbeddedData(IUnityContainer container)
        { 
            EltadorViews = Resolve(EltadorViewsConfiguration);
            VisualSettingPresets = Resolve(VisualSettingPresetsConfiguration);
            CollaborationIssues = Resolve(CollaborationIssuesConfiguration);
            SiteContextConfiguration = Resolve(SiteContextConfigurationConfiguration);
            SiteContextData = Resolve(SiteContextDataConfiguration);

            #region Local Methods

            // Overrides only the configuration dependency for this resolve, so the hosting API,
            // dispatcher, documents and logger still come from the container.
            ICadEmbeddedDataObjects Resolve(EmbeddedDataObjectConfiguration configuration)
            {
                return container.Resolve<ArchicadEmbeddedDataObjects>(new DependencyOverride<EmbeddedDataObjectConfiguration>(configuration));
            }

            #endregion
        }

        #endregion

        #region ICadEmbeddedData

        public ICadEmbeddedDataObjects EltadorViews { get; }

        public ICadEmbeddedDataObjects VisualSettingPresets { get; }

        public ICadEmbeddedDataObjects CollaborationIssues { get; }

        public ICadEmbeddedDataObjects SiteContextConfiguration { get; }

        public ICadEmbeddedDataObjects SiteContextData { get; }
        
        #endregion
        
        #region Private Properties

        /// <summary>
        /// Returns a fresh configuration on each access; the prefix ends in a dot and is matched
        /// against stored-data keys, e.g. Eltador.EmbeddedEltadorViews.&lt;guid&gt;.
        /// </summary>
        private static EmbeddedDataObjectConfiguration EltadorViewsConfiguration => new EmbeddedDataObjectConfiguration
        {
            Prefix = "Eltador.EmbeddedEltadorViews."
        };

        private static EmbeddedDataObjectConfiguration VisualSettingPresetsConfiguration => new EmbeddedDataObjectConfiguration
        {
            Prefix = "Eltador.EmbeddedSettings."
        };

        private static EmbeddedDataObjectConfiguration CollaborationIssuesConfiguration => new EmbeddedDataObjectConfiguration
        {
            Prefix = "Eltador.EmbeddedCollaborationIssues."
        };

        private static EmbeddedDataObjectConfiguration SiteContextConfigurationConfiguration => new EmbeddedDataObjectConfiguration
        {
            Prefix = "Eltador.EmbeddedSiteModelConfiguration."
        };

        /// <summary>
        /// Prefix for site model data, kept distinct from the site model configuration prefix
        /// above.
        /// </summary>
        private static EmbeddedDataObjectConfiguration SiteContextDataConfiguration => new EmbeddedDataObjectConfiguration
        {
            Prefix = "Eltador.EmbeddedSiteModelData."
        };

        #endregion
    }
}
