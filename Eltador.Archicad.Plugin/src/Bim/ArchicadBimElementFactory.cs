/*
 * Builds ArchicadBimElement instances through the Unity container, overriding the document and
 * element definition for each call while other constructor dependencies still come from the
 * container's registrations.
 */
using Eltador.Cad.Documents;
using Unity;
using Unity.Resolution;

namespace Eltador.Archicad.Plugin.Bim
{
    public class ArchicadBimElementFactory
    {
        private readonly IUnityContainer _container;

        public ArchicadBimElementFactory(IUnityContainer container)
        {
            _container = container;
        }

        public ArchicadBimElement CreateBimElement(ICadDocument document, ArchichadBimElementDefinition archichadBimElementDefinition)
        {
            // Unity applies these overrides by type across the whole resolution graph, not only to
            // ArchicadBimElement's own constructor.
            return _container.Resolve<ArchicadBimElement>(
                new DependencyOverride<ICadDocument>(document),
                new DependencyOverride<ArchichadBimElementDefinition>(archichadBimElementDefinition));
        }
    }
}
