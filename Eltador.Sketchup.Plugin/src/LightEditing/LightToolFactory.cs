/*
 * Turns a component instance into an edit controller. The instance's definition is deserialized
 * into light data, and that data's runtime type picks which controller class is resolved from the
 * Unity container. The controller then receives the data and the instance's model and
 * transformation, so it places the light where the instance sits.
 */
using System;
using Microsoft.Practices.Unity;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing {
	public class LightToolFactory {
		private readonly IUnityContainer container;
		private readonly LightSerializer lightSerializer;

		public LightToolFactory(IUnityContainer unityContainer, LightSerializer serializer)
		{
			container = unityContainer;
			lightSerializer = serializer;
		}

		public ILightSource CreateController(ComponentInstance instance)
		{
			var sketchupLight = lightSerializer.LoadFromEntity(instance.Definition);

			var result = ResolveController(sketchupLight);

			result.LightData = sketchupLight;
			result.LightSettings.SetTransform(((SketchupEntity)instance).Model, instance.Transformation);

			return result;
		}

		private ILightSource ResolveController(
			Eltador.Sketchup.Plugin.Export.SketchupLight light)
		{
			// Cases are tested in order, so if one listed light type derives from a later one, the
			// earlier case wins. Any type not listed, including a null light, throws
			// NotSupportedException.
			switch (light)
			{
				case Eltador.Sketchup.Plugin.Export.SketchupSpotLight _:
					return container.Resolve<SpotLightExporter>();
				case Eltador.Sketchup.Plugin.Export.SketchupIesLight _:
					return container.Resolve<CenterTargetController>();
				case Eltador.Sketchup.Plugin.Export.SketchupLinearLight _:
					return container.Resolve<LinearLightController>();
				case Eltador.Sketchup.Plugin.Export.SketchupRectangularLight _:
					return container.Resolve<RectangularLightExporter>();
				case Eltador.Sketchup.Plugin.Export.SketchupDiskLight _:
					return container.Resolve<DiskLightTool>();
				case Eltador.Sketchup.Plugin.Export.SketchupPointLight _:
					return container.Resolve<PointLightExporter>();
				default:
					throw new NotSupportedException();
			}
		}
	}
}
