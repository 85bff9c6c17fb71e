/*
 * Builds an image provider for a given issues provider by resolving it from the Unity container.
 */
using Eltador.Collaboration;
using Unity;
using Unity.Resolution;

namespace Eltador.Gui.Collaboration
{
    public class CollaborationImageProviderFactory : ICollaborationImageProviderFactory
    {
        private readonly IUnityContainer _container;

        public CollaborationImageProviderFactory(IUnityContainer container)
        {
            _container = container;
        }

        public ICollaborationImageProvider CreateFor(ICollaborationIssuesProvider provider)
        {
            // The override supplies the given provider for the constructor parameter of type
            // ICollaborationIssuesProvider.
            return _container.Resolve<ICollaborationImageProvider>(new ParameterOverride(typeof(ICollaborationIssuesProvider), provider));
        }
    }
}
