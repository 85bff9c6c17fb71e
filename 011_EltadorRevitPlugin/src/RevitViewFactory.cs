/*
 * Builds RevitView instances through the Unity container, overriding the document and View3D
 * constructor arguments with the given values while the container fills in the parser, dispatcher
 * and editor dependencies.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Documents;
using Unity;
using Unity.Resolution;

namespace Eltador.Revit.Plugin
{
    public class RevitViewFactory
    {
        private readonly IUnityContainer _container;
        
        public RevitViewFactory(IUnityContainer container)
        {
            _container = container;
        }

        public RevitView CreateView(ICadDocument document, View3D view3D)
        {
            var overridenView = _container.Resolve<RevitView>(
                new DependencyOverride<ICadDocument>(document),
                new DependencyOverride<View3D>(view3D));
            return overridenView;
        }
    }
}
