/*
 * Resolves View3DItem objects from a Unity container, injecting the caller's document key and 3D
 * view in place of any registered values for those types.
 */
using Unity;

namespace MaterialConversion
{
    public class ViewResolver
    {
        private readonly Unity.IUnityContainer container;

        public ViewResolver(Unity.IUnityContainer container)
        {
            this.container = container;
        }

        public View3DItem ResolveView(DocumentKey document, Autodesk.Revit.DB.View3D view)
        {
            // The overrides apply to every DependencyOverride-typed dependency in this resolution,
            // not just View3DItem's constructor.
            return container.Resolve<View3DItem>(new Unity.Resolution.DependencyOverride<DocumentKey>(document), new Unity.Resolution.DependencyOverride<Autodesk.Revit.DB.View3D>(view));
        }
    }
}
