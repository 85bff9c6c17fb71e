/*
 * Gathers the Archicad implementations of every CAD service into one ICad object that the rest of
 * the program uses. The constructor takes one instance per service and stores each in a get-only
 * property. The set of services is therefore fixed once the object is built. Nothing is created,
 * checked or shared here, and the lifetimes of the instances belong to whoever builds this object.
 */
using Eltador.Async;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Settings;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;
using Eltador.Threading;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.Remote;

namespace Eltador.Archicad.Plugin
{
  /// <summary>
  /// Has no behaviour of its own: callers reach Archicad features only through these seventeen
  /// properties.
  /// </summary>
  public class ArchicadCad : ICad
  {
    #region properties

    public ICadConfiguration Configuration { get; }

    public ICadLicense License { get; }

    public ICadEnvironment Environment { get; }

    public ICadAssets Assets { get; }

    public ICadSound Sound { get; }

    public ICadUploadManagement UploadManagement { get; }

    public ICadSettings Settings { get; }

    public ICadFeedbackDialog FeedbackDialog { get; }

    public ICadAboutDialog AboutDialog { get; }

    public ICadRenderingSync RenderingSync { get; }

    public ICadDocuments Documents { get; }

    public ICadEmbeddedData EmbeddedData { get; }

    public ICadViews Views { get; }

    public ICadStoredRenderings StoredRenderings { get; }

    public ICadMaterials Materials { get; }

    public ICadSiteLocations SiteLocations { get; }

    public ICadCustomObjects CustomObjects { get; }

    #endregion properties

    #region methods

    /// <summary>
    /// Takes every service as a constructor parameter so a dependency-injection container can build
    /// the object. No argument is checked, so a null is stored as it is and only fails later, when
    /// that property is used.
    /// </summary>
    public ArchicadCad(ICadConfiguration configuration,
                       ICadLicense license,
                       ICadEnvironment environment,
                       ICadAssets assets,
                       ICadSound sound,
                       ICadUploadManagement uploadManagement,
                       ICadSettings settings,
                       ICadFeedbackDialog feedbackDialog,
                       ICadAboutDialog aboutDialog,
                       ICadRenderingSync renderingSync,
                       ICadDocuments documents,
                       ICadEmbeddedData embeddedData,
                       ICadViews views,
                       ICadStoredRenderings storedRenderings,
                       ICadMaterials materials,
                       ICadSiteLocations siteLocations,
                       ICadCustomObjects customObjects)
    {
      Configuration = configuration;
      License = license;
      Environment = environment;
      Assets = assets;
      Sound = sound;
      UploadManagement = uploadManagement;
      Settings = settings;
      FeedbackDialog = feedbackDialog;
      AboutDialog = aboutDialog;
      RenderingSync = renderingSync;
      Documents = documents;
      EmbeddedData = embeddedData;
      Views = views;
      StoredRenderings = storedRenderings;
      Materials = materials;
      SiteLocations = siteLocations;
      CustomObjects = customObjects;
    }

    #endregion methods
  }
}
