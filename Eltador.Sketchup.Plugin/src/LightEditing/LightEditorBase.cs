/*
 * Base for the per-type light controllers. It holds the light data and builds both the bounds and
 * the drawn mesh from it through the shape builder. Each result is placed with the transform of
 * the placement model that the subclass supplies.
 */
using System.Linq;
using GlmSharp;

namespace LightEditing
{
	public abstract class LightEditorBase : ILightSource
	{
		private readonly LightShapeBuilder shapeBuilder;

		private Eltador.Sketchup.Plugin.Export.SketchupLight lightData;

		protected abstract LightModelBase PlacementSource { get; }

		public Eltador.Sketchup.Plugin.Export.SketchupLight LightData
		{
			get => lightData;
			set => lightData = value;
		}

		public LightModelBase LightSettings => PlacementSource;

		public virtual BoundsBuilder CreateSnapshot()
		{
			return BuildLightHandle();
		}

		public virtual void Initialize(Canvas canvas)
		{
			UpdateViewGeometry(canvas);
		}

		protected LightEditorBase(
			LightShapeBuilder builder
		)
		{
			shapeBuilder = builder;
		}

		protected BoundsBuilder BuildLightHandle()
		{
			var result = shapeBuilder.BuildLightBounds(LightData);

			var matrix = LightSettings.GetTransform();
			// Bounds are built in light-local space, so the placement transform moves them into
			// model space.
			result.Transform(matrix);
			return result;
		}

		protected void UpdateViewGeometry(Canvas canvas)
		{
			var vertices = shapeBuilder.ExpandVertices(shapeBuilder.BuildLightMesh(LightData));
			var matrix = LightSettings.GetTransform();

			canvas.SetDrawingColor(MeshFactory.TranslucentYellow);
			// Each vertex gets w = 1 so that the matrix's translation applies, and the resulting
			// xyz is widened to double precision for drawing.
			canvas.DrawTriangles(vertices.Select(vertex => (dvec3)(matrix * new vec4(vertex, 1f)).xyz).ToArray());
		}

		public abstract string LightName { get; }

		public abstract System.Collections.Generic.IEnumerable<InteractionTool> EnumerateLights();
		public abstract System.Collections.Generic.IEnumerable<InteractionTool> EnumerateChildren();
	}
}
