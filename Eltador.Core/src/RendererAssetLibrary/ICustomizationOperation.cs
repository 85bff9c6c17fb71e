/*
 * Adds a parametric options string to IAssetOperation.
 */
using Eltador.Assets.Modification;

namespace Eltador.RendererAssetLibrary
{
    public interface ICustomizationOperation : IAssetOperation
    {
        string ParametricOptionsData { get; }
    }
}
