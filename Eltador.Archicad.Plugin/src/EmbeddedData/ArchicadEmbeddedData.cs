/*
 * Builds the eight embedded-data stores the plugin exposes, one per kind of data, by resolving an
 * ArchicadEmbeddedDataObjects from the service container for each. Each resolve passes its own
 * configuration as an override, so the store's prefix decides which stored keys it reads and
 * writes. A key is the prefix, a GUID id, and an optional dot followed by a scope. Every prefix is
 * distinct and ends with a dot, so no prefix is the start of another and no store picks up another
 * store's entries. Each store reads and caches the open document's data when it is built, so
 * construction does one full read per store.
 */
using Eltador.Archicad.Plugin.Documents;
using Eltador.Bootstrapping;
using Eltador.Cad.EmbeddedData;

namespace Eltador.Archicad.Plugin.EmbeddedData;

/// <summary>
/// Archicad implementation of <see cref="ICadEmbeddedData"/>.
/// </summary>
/// <remarks>
/// We use a separate set of properties for each data object as the linkage to
/// the objects is only implicit when creating new Archicad properties.
/// </remarks>
public class ArchicadEmbeddedData : ICadEmbeddedData
{
    /// <inheritdoc/>
    public ICadEmbeddedDataObjects EltadorViews { get; }

    /// <inheritdoc/>
    public ICadEmbeddedDataObjects VisualSettingPresets { get; }

    /// <inheritdoc/>
    public ICadEmbeddedDataObjects CollaborationIssues { get; }
    
    /// <inheritdoc/>
    public ICadEmbeddedDataObjects SiteContextConfiguration { get; }

    /// <inheritdoc/>
    public ICadEmbeddedDataObjects SiteContextData { get; }
    
    /// <inheritdoc/>
    public ICadEmbeddedDataObjects BuildingPerformance { get; }

    /// <inheritdoc/>
    public ICadEmbeddedDataObjects RoomDetection { get; }

    /// <inheritdoc/>
    public ICadEmbeddedDataObjects LightPresets { get; }

    /// <summary>
    /// Each of these properties returns a new configuration on every access, and only the Prefix
    /// differs between them.
    /// </summary>
    private static EmbeddedDataObjectConfiguration EltadorViewsConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedEltadorViews."
    };
    private static EmbeddedDataObjectConfiguration VisualSettingPresetsConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedSettings."
    };
    private static EmbeddedDataObjectConfiguration CollaborationIssuesConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedCollaborationIssues."
    };
    private static EmbeddedDataObjectConfiguration SiteContextConfigurationConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedSiteModelConfiguration."
    };
    private static EmbeddedDataObjectConfiguration SiteContextDataConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedSiteModelData."
    };
    private static EmbeddedDataObjectConfiguration BuildingPerformanceConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedBuildingPerformance."
    };
    private static EmbeddedDataObjectConfiguration RoomDetectionConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedRoomDetection."
    };
    private static EmbeddedDataObjectConfiguration LightPresetsConfiguration => new()
    {
        Prefix = "Eltador.EmbeddedLightPresets."
    };

    public ArchicadEmbeddedData(IServiceProvider container)
    {
        EltadorViews = CreateDataObjects(EltadorViewsConfiguration, ref container);
        VisualSettingPresets = CreateDataObjects(VisualSettingPresetsConfiguration, ref container);
        CollaborationIssues = CreateDataObjects(CollaborationIssuesConfiguration, ref container);
        SiteContextConfiguration = CreateDataObjects(SiteContextConfigurationConfiguration, ref container);
        SiteContextData = CreateDataObjects(SiteContextDataConfiguration, ref container);
        BuildingPerformance = CreateDataObjects(BuildingPerformanceConfiguration, ref container);
        RoomDetection = CreateDataObjects(RoomDetectionConfiguration, ref container);
        LightPresets = CreateDataObjects(LightPresetsConfiguration, ref container);
    }

    /// <summary>
    /// Resolves a new store, supplying the given configuration as the value of its
    /// EmbeddedDataObjectConfiguration constructor parameter while the container supplies the other
    /// dependencies.
    /// </summary>
    private static ICadEmbeddedDataObjects CreateDataObjects(
        EmbeddedDataObjectConfiguration configuration,
        ref IServiceProvider container) =>
        container.Resolve<ArchicadEmbeddedDataObjects>(
            DependencyOverride.Create(configuration));
}
