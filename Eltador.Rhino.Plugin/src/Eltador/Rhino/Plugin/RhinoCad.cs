/*
 * Gathers the Rhino implementations of every host sub-API into one object for the renderer side.
 * All properties are init-only, so the set is fixed once the object is built. Any property left
 * out of the initializer stays null. Nothing here creates or connects the sub-APIs; each is
 * supplied through the initializer as is.
 */
namespace Eltador.Rhino.Plugin
{
  using Eltador.Cad;
  using Eltador.Cad.Assets;
  using Eltador.Cad.CustomObjects;
  using Eltador.Cad.Documents;
  using Eltador.Cad.EmbeddedData;
  using Eltador.Cad.Materials;
  using Eltador.Cad.RenderingSync;
  using Eltador.Cad.SiteLocations;
  using Eltador.Cad.Sounds;
  using Eltador.Cad.Views;

  /// <summary>
  /// The Rhino host's sub-APIs, handed to the renderer side as one <see cref="ICad"/>.
  /// </summary>
  public class RhinoCad : ICad
  {
    public ICadConfiguration Configuration { get; init; }
    public ICadLicense License { get; init; }
    public ICadEnvironment Environment { get; init; }
    public ICadAssets Assets { get; init; }
    public ICadSound Sound { get; init; }
    public ICadUploadManagement UploadManagement { get; init; }
    public ICadSettings Settings { get; init; }
    public ICadFeedbackDialog FeedbackDialog { get; init; }
    public ICadAboutDialog AboutDialog { get; init; }
    public ICadRenderingSync RenderingSync { get; init; }
    public ICadDocuments Documents { get; init; }
    public ICadEmbeddedData EmbeddedData { get; init; }
    public ICadViews Views { get; init; }
    public ICadStoredRenderings StoredRenderings { get; init; }
    public ICadMaterials Materials { get; init; }
    public ICadSiteLocations SiteLocations { get; init; }
    public ICadCustomObjects CustomObjects { get; init; }
  }
}
