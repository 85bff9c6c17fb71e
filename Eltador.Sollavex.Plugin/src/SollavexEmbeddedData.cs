using Eltador.Cad.EmbeddedData;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Unity;
using Unity.Resolution;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// One store object per data tag. Each is resolved separately, so the five never share state
    /// unless SollavexEmbeddedDataObjects is registered as a singleton.
    /// </summary>
    public class SollavexEmbeddedData : ICadEmbeddedData
    {
        public ICadEmbeddedDataObjects EltadorViews { get; }
        public ICadEmbeddedDataObjects VisualSettingPresets { get; }
        public ICadEmbeddedDataObjects CollaborationIssues { get; }
        public ICadEmbeddedDataObjects SiteContextConfiguration { get; }
        public ICadEmbeddedDataObjects SiteContextData { get; }
        // The host has no data tag for these three, so it stores none of them.
        public ICadEmbeddedDataObjects BuildingPerformance => null;
        public ICadEmbeddedDataObjects RoomDetection => null;
        public ICadEmbeddedDataObjects LightPresets => null;

        public SollavexEmbeddedData(IUnityContainer container)
        {
            // DependencyOverride sets the EltadorDataTagTypes constructor argument; the other
            // dependencies still come from the container.
            EltadorViews = container.Resolve<SollavexEmbeddedDataObjects>(new DependencyOverride<EltadorDataTagTypes>(EltadorDataTagTypes.EltadorViewTag));
            VisualSettingPresets = container.Resolve<SollavexEmbeddedDataObjects>(new DependencyOverride<EltadorDataTagTypes>(EltadorDataTagTypes.EltadorPresetTag));
            CollaborationIssues = container.Resolve<SollavexEmbeddedDataObjects>(new DependencyOverride<EltadorDataTagTypes>(EltadorDataTagTypes.EltadorCollaborationTag));
            SiteContextConfiguration = container.Resolve<SollavexEmbeddedDataObjects>(new DependencyOverride<EltadorDataTagTypes>(EltadorDataTagTypes.EltadorSiteContextConfigurationTag));
            SiteContextData = container.Resolve<SollavexEmbeddedDataObjects>(new DependencyOverride<EltadorDataTagTypes>(EltadorDataTagTypes.EltadorSiteContextDataTag));
        }
    }
}
