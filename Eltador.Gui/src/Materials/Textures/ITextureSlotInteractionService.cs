namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// Provides methods to interact with <see cref="TextureSlotBase" />.
    /// </summary>
    public interface ITextureSlotInteractionService
    {
        /// <summary>
        /// Opens the texture source selection window for the given <paramref name="textureSlot" />.
        /// </summary>
        /// <param name="textureSlot">The <see cref="TextureSlotBase" /> to update.</param>
        void PromptTextureSourceSelection(TextureSlotBase textureSlot);
    }
}
