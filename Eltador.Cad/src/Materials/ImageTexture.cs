/*
 * Texture whose image comes from a required texture source and which inherits the base texture
 * settings.
 */
namespace Eltador.Cad.Materials
{
    public sealed class ImageTexture : Texture
    {
        public required TextureSource ImageSource { get; init; }
    }
}
