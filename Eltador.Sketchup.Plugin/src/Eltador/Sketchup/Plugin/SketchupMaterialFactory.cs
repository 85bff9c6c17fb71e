/*
 * Creates material wrappers through the Unity container, which supplies the dispatcher, parser and
 * updater while the caller passes the document and native material.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;
using JetBrains.Annotations;
using Unity;
using Unity.Resolution;

namespace Eltador.Sketchup.Plugin
{
	/// <summary>
	/// Factory for <see cref="SketchupMaterial"/> and <see cref="SketchupLibraryMaterial"/>.
	/// </summary>
	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	public class SketchupMaterialFactory
	{
		private readonly IUnityContainer _container;

		public SketchupMaterialFactory(IUnityContainer container)
		{
			_container = container;
		}

		public SketchupMaterial CreateMaterial(SketchupDocument currentDocument, IMaterial material)
		{
			// The overrides put these arguments in place of the container's registrations for
			// SketchupDocument and IMaterial during this one resolve.
			return _container.Resolve<SketchupMaterial>(
				new DependencyOverride<SketchupDocument>(currentDocument),
				new DependencyOverride<IMaterial>(material));
		}

		public	SketchupLibraryMaterial CreateLibraryMaterial(IMaterial material)
		{
			return _container.Resolve<SketchupLibraryMaterial>(
				new DependencyOverride<IMaterial>(material));
		}
	}
}
