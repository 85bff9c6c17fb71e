/*
 * Holds a plugin-side copy of the API's transform, with explicit casts both ways that carry
 * position, angle and scaling and map IsMirrored to and from the API's Reflected.
 */
using Eltador.Archicad.ArchicadApi;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Geometry;

public record ArchicadTransform(dvec3 Position, double Angle, dvec3 ScalingFactor, bool IsMirrored)
{
	public static explicit operator ArchicadApi.ArchicadTransform (ArchicadTransform transform)
	{
		return new ArchicadApi.ArchicadTransform (transform.Position, transform.Angle, transform.ScalingFactor, transform.IsMirrored);
	}

	public static explicit operator ArchicadTransform (ArchicadApi.ArchicadTransform transform)
	{
		return new ArchicadTransform (transform.Position, transform.Angle, transform.ScalingFactor, transform.Reflected);
	}
}
