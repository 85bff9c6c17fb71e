/*
 * Holds a spot light's center, target and extra spin angle, and turns them into a placement
 * matrix. SetTransform seeds all three from an incoming matrix and keeps that matrix. GetTransform
 * later rebuilds the placement by re-aiming the kept matrix toward the current target and spinning
 * it about the aim axis. The two drag handles write Center and Target directly.
 */
using GlmSharp;
using System;
using System.Collections.Generic;

namespace LightEditing
{
	public class SpotLightModel : LightModelBase
	{
		/// <summary>
		/// Last matrix given to SetTransform; while null, GetTransform builds a fresh orientation
		/// from center and target instead.
		/// </summary>
		private mat4? Transform;

		public SpotLightModel()
		{
			Target = null;
			CenterTargetRotationAngle = 0.0;
		}

		public vec3? Center { get; set; }

		public vec3? Target { get; set; }

		public double CenterTargetRotationAngle { get; set; }

		public override mat4 GetTransform()
		{
			if (Center.HasValue)
			{
				var center = Center.Value;

				if (Target.HasValue)
				{
					var target = Target.Value;

					if (!Transform.HasValue)
					{
						return MeshFactory.CreateOrientation(center, target - center);
					}
					else
					{
						var transform = Transform.Value;
						var oldDirection = (dvec3)(transform * vec4.UnitZ).xyz;
						var oldLocation = transform.Column3.xyz;

						var newDirection = (dvec3)(target - center);
						var cr = dvec3.Cross(oldDirection, newDirection);
						var rotationAngle = MeshFactory.AngleBetween(oldDirection, newDirection);
						// Rotates the old local Z onto the new aim about their cross product;
						// angles at or below 1e-5 skip this, since the cross product is then near
						// zero.
						var rotation = rotationAngle > 0.00001 ? mat4.Rotate((float)rotationAngle, (vec3)cr) : mat4.Identity;

						var rotationAngle2 = CenterTargetRotationAngle;
						var rotation2 = rotationAngle2.Equals(0.0) ? mat4.Identity : mat4.Rotate((float)rotationAngle2, (vec3)newDirection);

						// Read right to left: apply the kept matrix, move its origin back to zero,
						// re-aim, spin, then place at the current center.
						return mat4.Translate(center) * rotation2 * rotation * mat4.Translate(-oldLocation) * transform;
					}
				}
				else
				{
					return MeshFactory.CreateOrientation(center, -vec3.UnitZ);
				}
			}
			else
			{
				return mat4.Identity;
			}
		}

		public override void SetTransform(SketchupModel model, mat4 matrix)
		{
			Transform = matrix;

			Center = matrix.Column3.xyz;
			// The target is sought along the matrix's local Z axis (w = 0, so no translation)
			// through GetHitPointOrFallback; any earlier spin angle is cleared.
			Target = MeshFactory.GetHitPointOrFallback(model, Center.Value, (matrix * vec4.UnitZ).xyz);
			CenterTargetRotationAngle = 0.0;
		}

		public void ApplyTransform(SketchupModel model, mat4 matrix)
		{
			SetTransform(model, matrix);
		}

		public IEnumerable<InteractionTool> EnumerateHandles(ToolHost host, ExportTarget exportTarget)
		{
			yield return new SnapDragTool(host, exportTarget, PositionValue, SetPositionValue);
			yield return new SnapDragTool(host, exportTarget, TargetPositionValue, SetTargetPosition);
		}

		private vec3? PositionValue()
		{
			return Center;
		}

		private void SetPositionValue(vec3 value)
		{
			Center = value;
		}

		private vec3? TargetPositionValue()
		{
			return Target;
		}

		private void SetTargetPosition(vec3 value)
		{
			Target = value;
		}
	}
}
