/*
 * Creates an ICadMaterial for a given document and material entry by resolving SollavexMaterial
 * from the Unity container passed in at construction.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Sollavex.Plugin.Models;
using Unity;
using Unity.Resolution;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// Builds materials through the container so that SollavexMaterial gets its other
    /// dependencies injected.
    /// </summary>
    public class CadMaterialFactory : ICadMaterialFactory
    {
        private readonly IUnityContainer _container;

        public CadMaterialFactory(IUnityContainer container)
        {
            _container = container;
        }

        public ICadMaterial CreateMaterial(ICadDocument document, MaterialEntry materialEntry)
        {
            // The two overrides supply this call's document and entry, while every other
            // constructor argument comes from the container's registrations.
            return _container.Resolve<SollavexMaterial>(new DependencyOverride<ICadDocument>(document),
                                                           new DependencyOverride<MaterialEntry>(materialEntry));
        }
    }
}
