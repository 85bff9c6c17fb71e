/*
 * Holds shared rendering defaults: numeric constants, colors that are all white, and material
 * values copied from MaterialParameter.Default once during type initialization, so later changes
 * to that default are not seen here.
 */
using System.Windows.Media;
using Eltador.RendererApi;

namespace MaterialConversion
{
    /// <summary>
    /// Defines default values
    /// </summary>
    public static class RenderDefaults
    {
        #region Constant Values

        /// <summary>
        /// Const values are copied into the code that uses them at compile time, so changing one
        /// needs that code rebuilt.
        /// </summary>
        public const float MaxDimension = 5000;

        public const double UnitScale = 1.0;

        public const double ThumbnailScale = 1.5;

        public const float DefaultStrokeWidth = 3;

        public const float DefaultThickness = 1;

        public const double DefaultOpacityScale = 1.0;

        #endregion

        #region Default Colors

        /// <summary>
        /// These colors are static readonly because a Color struct cannot be a C# const.
        /// </summary>
        public static readonly Color PrimaryColor = Colors.White;

        public static readonly Color SecondaryColor = Colors.White;

        public static readonly Color AccentColor = Colors.White;

        /// <summary>
        /// Opacity value
        /// </summary>
        public static readonly float MaterialOpacity = MaterialParameter.Default.opacity;

        /// <summary>
        /// Roughness value
        /// </summary>
        public static readonly float MaterialRoughness = MaterialParameter.Default.roughness;

        /// <summary>
        /// Metallic value
        /// </summary>
        public static readonly float MaterialMetallic = MaterialParameter.Default.metallic;

        /// <summary>
        /// Specular value
        /// </summary>
        public static readonly float MaterialSpecular = MaterialParameter.Default.specular;

        public static readonly Color HighlightColor = Colors.White;

        public static readonly Color ShadowColor = Colors.White;
        #endregion
    }    
}
