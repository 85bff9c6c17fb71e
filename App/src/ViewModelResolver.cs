/*
 * Builds a SceneExportContext through the Unity container, overriding dependencies of type View3D,
 * DecalScene and CancellationToken with the given arguments while the container supplies
 * everything else.
 */
using Autodesk.Revit.DB;
using Microsoft.Practices.Unity;
using System.Threading;

namespace App
{
    /// <summary>
    /// Resolves a scene export context for a view from the container.
    /// </summary>
    public class ViewModelResolver
    {
        private readonly IUnityContainer container;

        public ViewModelResolver(IUnityContainer container)
        {
            this.container = container;
        }

        public SceneExportContext ResolveView(View3D view, DecalScene scene, CancellationToken cancellationToken)
        {
            // The overrides match by type, so every parameter of these types in the resolved graph
            // gets these same values.
            return container.Resolve<SceneExportContext>(
                new DependencyOverride<View3D>(view),
                new DependencyOverride<DecalScene>(scene),
                new DependencyOverride<CancellationToken>(cancellationToken));
        }
    }
}
