namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Describes the unit a light's brightness is given in.
    /// </summary>
    public enum LightBrightnessUnit
    {
        /// <summary>
        /// Values are implicit from zero, so reordering members changes their numbers across the
        /// interop boundary.
        /// </summary>
        Intensity,
        Lumen,
        Candela,
        Lux,
        FootCandle
    }
}
