/*
 * Water material with a required color, wave height, wave scale and caustics intensity; wind
 * settings are optional overrides and may be null.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Eltador's water material.
    /// </summary>
    public sealed class WaterMaterial : Material
    {
        public required ColorSource WaterColor { get; set; }
        public WindSettings? WindSettingsOverrides { get; set; }
        public required double WaveHeight { get; set; }
        public required double WaveScale { get; set; }
        public required double CausticsIntensity { get; set; }
    }
}
