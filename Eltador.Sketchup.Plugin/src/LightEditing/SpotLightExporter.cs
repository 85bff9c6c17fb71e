/*
 * Edits and draws a spot light whose position and aim come from a SpotLightModel. The model's two
 * snap-drag handles move the light center and the target. An extra axis-rotate tool turns a radius
 * around the beam axis into the light's beam angle. CreateSnapshot and Initialize both build a
 * 64-segment fan cone from the center-target distance and the beam angle, placed by the model's
 * transform. With no target they fall back to the plain light handle, and with no center they
 * produce nothing.
 */
using Eltador.Sketchup.Plugin.Export;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LightEditing
{
	public class SpotLightExporter : LightEditorBase
	{
		readonly ToolHost Host;
		readonly ExportTarget ExportTarget;
		readonly SpotLightModel model = new SpotLightModel();

		public SpotLightExporter(ToolHost host, ExportTarget exportTarget, LightShapeBuilder shapeBuilder) : base(shapeBuilder)
		{
			Host = host;
			ExportTarget = exportTarget;

			LightData = new SketchupSpotLight();
		}

		/// <summary>
		/// Limits that SetRadius clamps the beam angle to, 16 to 90 degrees, stored in radians.
		/// </summary>
		static readonly double MaxBeamAngle = AngleConverter.ToRadians(90);
		static readonly double MinBeamAngle = AngleConverter.ToRadians(16);

		public override string LightName {
			get { return StringTable.GetString2(5620); }
		}

		public SketchupSpotLight Light { get { return (SketchupSpotLight)LightData; } }

		private SpotLightModel Model { get { return model; } }

		protected override LightModelBase PlacementSource { get { return Model; } }

		public override IEnumerable<InteractionTool> EnumerateLights()
		{
			return Model.EnumerateHandles(Host, ExportTarget);
		}

		public override IEnumerable<InteractionTool> EnumerateChildren()
		{
			foreach (var element in Model.EnumerateHandles(Host, ExportTarget))
			{
				yield return element;
			}
			// The rotate tool reads and writes the cone radius, so dragging it changes
			// Light.BeamAngle rather than any position.
			yield return new AxisRotateTool(GetRadius, SetRadius, GetTargetPosition, GetTargetDirection);
		}

		public override BoundsBuilder CreateSnapshot()
		{
			if (Model.Center.HasValue)
			{
				if (Model.Target.HasValue)
				{
					var lightPosition = Model.Center.Value;
					var targetPosition = Model.Target.Value;
					var transform = Model.GetTransform();
					var length = (targetPosition - lightPosition).Length;
					// Half the beam angle opens the cone, so radius = length·tan(angle/2); a 90°
					// beam over length 10 gives radius 10.
					var radius = length * Math.Tan(Light.BeamAngle / 2);
					var mesh = BoundsBuilder.FromDimensions(MeshFactory.CreateFan(length, radius, 64));
					mesh.ApplyTransform(transform);
					return mesh;
				}
				else
				{
					return BuildLightHandle();
				}
			}
			else
			{
				return null;
			}
		}

		public override void Initialize(Canvas canvas)
		{
			if (Model.Center.HasValue)
			{
				if (Model.Target.HasValue)
				{
					var lightPosition = Model.Center.Value;
					var targetPosition = Model.Target.Value;
					canvas.ExpandBounds((dvec3)lightPosition, (dvec3)targetPosition);
					canvas.SetLineStyle(DrawStyle.Dashed);
					canvas.SetLineWidth(1);
					canvas.DrawLine((dvec3)lightPosition, (dvec3)targetPosition);

					var transform = Model.GetTransform();
					var length = (targetPosition - lightPosition).Length;
					var radius = length * Math.Tan(Light.BeamAngle / 2);
					var points = MeshFactory.CreateFan(length, radius, 64).Select(v => (dvec3)(transform * new vec4(v, 1.0f)).xyz).ToArray();
					canvas.SetColor(MeshFactory.TranslucentYellow);
					canvas.DrawPolygon(points);
					canvas.SetColor(MeshFactory.Gray);
					// The outline is drawn without the fan's first point, while the filled polygon
					// uses all points.
					canvas.DrawPolyline(points.Skip(1).ToArray());
				}
				else
				{
					UpdateViewGeometry(canvas);
				}
			}
		}

		private double GetRadius()
		{
			return GetLength() * Math.Tan(Light.BeamAngle / 2);
		}

		private void SetRadius(double radius)
		{
			var length = GetLength();
			// This inverts GetRadius: radius 5 at length 5 gives atan2 = 45°, doubled to 90°, the
			// upper limit; radius 0 gives 0, raised to 16°.
			var beamAngle = Math.Atan2(radius, length) * 2;
			if (beamAngle < MinBeamAngle)
			{
				beamAngle = MinBeamAngle;
			}
			else if (beamAngle > MaxBeamAngle)
			{
				beamAngle = MaxBeamAngle;
			}
			Light.BeamAngle = beamAngle;
		}

		/// <summary>
		/// These helpers read Nullable.Value, so they throw if Center or Target is unset; the axis
		/// tool relies on both being placed.
		/// </summary>
		private vec3 GetTargetPosition()
		{
			return Model.Target.Value;
		}

		private vec3 GetTargetDirection()
		{
			return Model.Target.Value - Model.Center.Value;
		}

		private double GetLength()
		{
			// The center-target distance goes through UnitConverter.ToModelUnits before the radius
			// math in GetRadius and SetRadius.
			return UnitConverter.ToModelUnits((double)(Model.Target.Value - Model.Center.Value).Length);
		}
	}
}
