/*
 * Albedo setting that takes its surface color from one color source.
 */
namespace Eltador.Cad.Materials
{
    public sealed class ColorAlbedoSettings : AlbedoSettings
    {
        public required ColorSource Color { get; init; }
    }
}
