/*
 * Gives access to eight named collections of embedded data kept in the SketchUp model. Each
 * collection is resolved from the Unity container as a SketchupEmbeddedDataObjects, with an
 * EmbeddedDataObjectConfiguration override that supplies its dictionary name. All resolution
 * happens once, in the constructor, and the get-only properties then return those objects. Five
 * names come from private static configuration properties, and the other three are passed inline
 * to the Resolve helper.
 */
using Eltador.Cad.EmbeddedData;
using Unity;
using Unity.Resolution;

namespace Eltador.Sketchup.Plugin
{
  public class SketchupEmbeddedData : ICadEmbeddedData
  {
    public SketchupEmbeddedData(IUnityContainer container)
    {
      // Each embedded collection shares the same implementation. Only the injected configuration,
      // and so the attribute dictionary name, differs.
      EltadorViews = container.Resolve<SketchupEmbeddedDataObjects>(
        new DependencyOverride<EmbeddedDataObjectConfiguration>(EltadorViewsConfiguration));
      VisualSettingPresets = container.Resolve<SketchupEmbeddedDataObjects>(
        new DependencyOverride<EmbeddedDataObjectConfiguration>(VisualSettingPresetsConfiguration));
      CollaborationIssues = container.Resolve<SketchupEmbeddedDataObjects>(
        new DependencyOverride<EmbeddedDataObjectConfiguration>(CollaborationIssuesConfiguration));
      SiteContextConfiguration = container.Resolve<SketchupEmbeddedDataObjects>(
        new DependencyOverride<EmbeddedDataObjectConfiguration>(SiteContextConfigurationConfiguration));
      SiteContextData = container.Resolve<SketchupEmbeddedDataObjects>(
        new DependencyOverride<EmbeddedDataObjectConfiguration>(SiteContextDataConfiguration));
      // These three collections hand their dictionary name straight to Resolve instead of going
      // through a named configuration property, but the override they produce has the same shape.
      BuildingPerformance = Resolve(container, "Eltador.BuildingPerformance");
      RoomDetection = Resolve(container, "Eltador.RoomDetection");
      LightPresets = Resolve(container, "Eltador.LightPresets");
    }

    /// <summary>
    /// Wraps the name in a new configuration that sets only DictionaryName. The override applies
    /// just to this one Resolve call.
    /// </summary>
    private static ICadEmbeddedDataObjects Resolve(IUnityContainer container, string dictionaryName) =>
      container.Resolve<SketchupEmbeddedDataObjects>(new DependencyOverride<EmbeddedDataObjectConfiguration>(
        new EmbeddedDataObjectConfiguration { DictionaryName = dictionaryName }));

    /// <summary>
    /// Each property is set once in the constructor and has no setter, so repeated reads return the
    /// same collection object for the lifetime of this instance.
    /// </summary>
    public ICadEmbeddedDataObjects EltadorViews { get; }
    public ICadEmbeddedDataObjects VisualSettingPresets { get; }
    public ICadEmbeddedDataObjects CollaborationIssues { get; }
    public ICadEmbeddedDataObjects SiteContextConfiguration { get; }
    public ICadEmbeddedDataObjects SiteContextData { get; }
    public ICadEmbeddedDataObjects BuildingPerformance { get; }
    public ICadEmbeddedDataObjects RoomDetection { get; }
    public ICadEmbeddedDataObjects LightPresets { get; }

    /// <summary>
    /// These dictionary names are stored in saved models. Renaming one hides data already written
    /// under the old name.
    /// </summary>
    private static EmbeddedDataObjectConfiguration EltadorViewsConfiguration =>
      new EmbeddedDataObjectConfiguration
      {
        DictionaryName = "Eltador.EmbeddedEltadorViews"
      };

    /// <summary>
    /// Like every configuration property here, this builds a new object on each read. The
    /// constructor reads it only once.
    /// </summary>
    private static EmbeddedDataObjectConfiguration VisualSettingPresetsConfiguration =>
      new EmbeddedDataObjectConfiguration
      {
        DictionaryName = "Eltador.EmbeddedSettings"
      };
    private static EmbeddedDataObjectConfiguration CollaborationIssuesConfiguration =>
      new EmbeddedDataObjectConfiguration
      {
        DictionaryName = "Eltador.EmbeddedCollaborationIssues"
      };

    /// <summary>
    /// Site context configuration and site data use separate dictionaries, so each can be read or
    /// cleared on its own.
    /// </summary>
    private static EmbeddedDataObjectConfiguration SiteContextConfigurationConfiguration =>
     new EmbeddedDataObjectConfiguration
     {
       DictionaryName = "Eltador.SiteModelConfiguration"
     };
    private static EmbeddedDataObjectConfiguration SiteContextDataConfiguration =>
     new EmbeddedDataObjectConfiguration
     {
       DictionaryName = "Eltador.SiteModelData"
     };
  }
}
