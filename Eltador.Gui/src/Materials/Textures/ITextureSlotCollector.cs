namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// The texture slot collector the bootstrappers register (005, 002, 006); no code of any part
    /// calls a member of it.
    /// </summary>
    public interface ITextureSlotCollector
    {
    }
}
