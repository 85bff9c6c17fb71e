/*
 * Builds a render presenter for given site data by resolving it from the Unity container, with the
 * supplied SiteData overriding that dependency.
 */
using Microsoft.Practices.Unity;

namespace LightEditing
{
    public class ContainerResolver : IEditorFactory
    {
        private readonly IUnityContainer container;

        public ContainerResolver(IUnityContainer container)
        {
            this.container = container;
        }

        public IRenderPresenter CreateEditor(SiteData siteData)
        {
            return container.Resolve<IRenderPresenter>(new DependencyOverride<SiteData>(siteData));
        }
    }
}
