using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures.TextureSourceProvider
{
    /// <summary>
    /// Turns a file, or the image of another slot, into the image a texture slot shows.
    /// </summary>
    public interface ITextureSourceProvider
    {
        TextureSource GetSourceFromFile(string sourceFile, bool isEmbedded);

        TextureSource GetSourceFromTextureSlot(TextureSlotBase sourceSlot);
    }
}
