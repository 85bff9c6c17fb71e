/*
 * Holds one material's settings as managed values, with the name and texture path as plain strings
 * and the extra data unwrapped; the extension methods copy it field by field to and from the
 * pointer-based struct passed to Archicad.
 */
namespace Eltador.Archicad.ArchicadApi
{
    public struct ArchicadMaterialParameter
    {
        public string Name;
        public API_MaterTypeID MType;

        public double AmbientPc;
        public double DiffusePc;
        public double SpecularPc;
        public double TranspPc;
        public double Shine;
        public double TranspAtt;
        public double EmissionAtt;

        // ApiRgbColor
        public ApiRgbColor SurfaceRgb;
        public ApiRgbColor SpecularRgb;
        public ApiRgbColor EmissionRgb;

        // for texture
        public double XSize;
        public double YSize;
        public double RotAng;

        public bool IsTransparentPattern;

        public bool LocationHasExtension;
        public string TextureLocation;

        /// <summary>
        /// A null Data here means there is no extra data, and converting to native then gives a
        /// zero pointer and size 0.
        /// </summary>
        public EltadorMaterialDataContainer EltadorMaterialDataContainer;
    }
}
