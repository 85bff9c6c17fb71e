namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Specifies a texture roughness setting.
    /// </summary>
    public sealed class PlainRoughnessSettings : RoughnessSettings
    {
        /// <summary>
        /// A single constant roughness, in contrast to TextureRoughnessSettings.
        /// </summary>
        public required double Roughness { get; init; }
    }
}
