/*
 * Four slots with implicit values from Albedo = 0 through Roughness = 3.
 */
namespace Eltador.Materials.Textures
{
    public enum TextureSlotType
    {
        Albedo,
        Mask,
        Bump,
        Roughness
    }
}
