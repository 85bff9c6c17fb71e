/*
 * Creates RevitMaterial objects through the Unity container. It overrides only the Revit material
 * and the document, so the container supplies the dispatcher, selector, storage, updater and
 * logger for each new instance.
 */
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Unity.Resolution;
using Unity;

namespace Eltador.Revit.Plugin.MaterialEditor
{
	public class RevitMaterialFactory : IRevitMaterialFactory
	{
		private readonly IUnityContainer _container;
		public RevitMaterialFactory(IUnityContainer container)
		{
			_container = container;
		}

		public RevitMaterial CreateMaterial(Material material, ICadDocument document)
		{
			return _container.Resolve<RevitMaterial>(
				new DependencyOverride<Material>(material),
				new DependencyOverride<ICadDocument>(document));
		}
	}
}
