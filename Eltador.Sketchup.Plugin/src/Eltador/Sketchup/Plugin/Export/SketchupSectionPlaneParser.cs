using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupSectionPlaneParser
    {
        public SectionPlane ParseActiveSectionPlane(IModel model)
        {
            var activeSectionPlane = model.ActiveSectionPlane();
            if (activeSectionPlane == null)
            {
                return new NoSectionPlane();
            }

            // Example: a plane (1, 2, 3, 10) with its distance in inches becomes (-1, -3, 2,
            // 0.254).
            return new ExplicitSectionPlane { SectionPlane = Transform(activeSectionPlane.Value)};
        }

        /// <summary>
        /// The plane normal is remapped axis by axis, and only w, the distance term, is scaled from
        /// inches to meters.
        /// </summary>
        private dvec4 Transform(dvec4 p)
        {
            // Transform from Sketchup coordinates (x right, z up) into Eltador coordinate system (x right, y up and length scaled from inches to meters)
            return new dvec4(
                -p.x,
                -p.z,
                p.y,
                LengthUnitConverter.InchToMeter(p.w)
                );
        }
    }
}
