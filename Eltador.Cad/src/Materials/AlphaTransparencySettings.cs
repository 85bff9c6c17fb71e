namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A simple color alpha transparency setting.
    /// </summary>
    public class AlphaTransparencySettings : TransparencySettings
    {
        /// <summary>
        /// Tint defaults to white (1,1,1) through the implicit dvec3 conversion. Opacity and
        /// RefractiveIndex default to 0.
        /// </summary>
        public ColorSource TintColor { get; set; } = GlmSharp.dvec3.Ones;
        public double Opacity { get; set; }
        public double RefractiveIndex { get; set; }
    }
}
