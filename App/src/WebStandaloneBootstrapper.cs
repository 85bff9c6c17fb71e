/*
 * Passes the container, API provider and module catalog straight to the base web bootstrapper and
 * sets Title from an embedded string resource.
 */
namespace App
{
  public class WebStandaloneBootstrapper : WebBootstrapperBase
  {
    private const string Category = "Web Standalone";

    public WebStandaloneBootstrapper(Microsoft.Practices.Unity.IUnityContainer indirectRevitContainer, IApiProvider apiProvider, ModuleCatalog moduleCatalog)
      : base(indirectRevitContainer, apiProvider, moduleCatalog)
    {
      Title = EmbeddedStrings.GetString(31169);
    }
  }
}
