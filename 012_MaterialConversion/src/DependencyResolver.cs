using System.Threading;
using Autodesk.Revit.DB;
using Unity;
using Unity.Resolution;

// ReSharper disable once CheckNamespace, MemoryAllocationExpression
#pragma warning disable IDE0007 // Use implicit type
namespace MaterialConversion
{
    /// <summary>
    ///     Resolves view dependent objects through the dependency injection container.
    /// </summary>
    public class DependencyResolver
    {
        /// <summary>
        ///     The dependency injection container used to create the objects.
        /// </summary>
        private readonly IUnityContainer m_diContainer;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="diContainer">The dependency injection container to use.</param>
        public DependencyResolver(IUnityContainer diContainer)
        {
            // Set our dependency injection container
            m_diContainer = diContainer;
        }

        /// <summary>
        ///     Resolves a new <see cref="ISoundPlacer"/> for the specified view.
        /// </summary>
        /// <param name="sdkView3d">The SDK 3D view to resolve a <see cref="ISoundPlacer"/> for.</param>
        /// <param name="context">The document the view belongs to.</param>
        /// <param name="cancel">The token used to cancel the operation.</param>
        /// <returns>The resolved <see cref="ISoundPlacer"/> instance.</returns>
        public ISoundPlacer ResolvePlacer(View3D sdkView3d,
            PaintingDocument context, CancellationToken cancel)
        {
            // Each call builds a new placer; the overrides replace any registered View3D,
            // PaintingDocument and CancellationToken only for this resolve, so placers for
            // different views never share these three values.
            return m_diContainer.Resolve<ISoundPlacer>(new DependencyOverride<View3D>(sdkView3d),
                new DependencyOverride<PaintingDocument>(context), new DependencyOverride<CancellationToken>(cancel));
        }
    }
}
