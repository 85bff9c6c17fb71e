using Eltador.Cad.Views;
using GlmSharp;
using Rhino.DocObjects;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>
	/// Turns a clipping plane into the renderer's section plane (normal and distance in the exported
	/// world); no clipping plane gives <see cref="NoSectionPlane"/>.
	/// </summary>
	public class RhinoClippingPlaneParser
	{
		public SectionPlane ParseClippingPlane(ClippingPlaneObject clippingPlane)
		{
			if (clippingPlane == null)
			{
				return new NoSectionPlane();
			}

			var plane = clippingPlane.ClippingPlaneGeometry;
			var world = RhinoGeometryParser.GetWorldTransformation(clippingPlane.Document.ModelUnitSystem);
			var origin = (world * new dvec4(plane.Origin.ToGlm(), 1)).xyz;
			var normal = (RhinoGeometryParser.WorldRotation * plane.Normal.ToGlm()).Normalized;
			return new ExplicitSectionPlane { SectionPlane = new dvec4(normal, -dvec3.Dot(normal, origin)) };
		}
	}
}
