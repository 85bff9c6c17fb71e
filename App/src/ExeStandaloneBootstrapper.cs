/*
 * Passes the container, API provider and module catalog straight to the base bootstrapper and sets
 * Title from an embedded string resource.
 */
namespace App
{
  public class ExeStandaloneBootstrapper : BootstrapperBase
  {
    private const string Category = "Exe Standalone";

    public ExeStandaloneBootstrapper(Microsoft.Practices.Unity.IUnityContainer indirectRevitContainer, IApiProvider apiProvider, ModuleCatalog moduleCatalog)
      : base(indirectRevitContainer, apiProvider, moduleCatalog)
    {
      Title = EmbeddedStrings.GetString(31140);
    }
  }
}
