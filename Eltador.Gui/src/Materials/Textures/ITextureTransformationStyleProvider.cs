
namespace Eltador.Gui.Materials.Textures
{
    /// <summary>
    /// Provides a transformation style.
    /// </summary>
    public interface ITextureTransformationStyleProvider
    {
        /// <summary>
        /// Gets the transformation style.
        /// </summary>
        TransformationStyle TransformationStyle { get; }
    }
}
