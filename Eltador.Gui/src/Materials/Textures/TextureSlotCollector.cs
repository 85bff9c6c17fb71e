namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// The registered <see cref="ITextureSlotCollector" />; no code of any part calls a member of it.
    /// </summary>
    public class TextureSlotCollector : ITextureSlotCollector
    {
    }
}
