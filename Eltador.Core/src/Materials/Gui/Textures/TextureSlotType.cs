/*
 * Four texture slot kinds, numbered 0 to 3; ALBEDO is the default and is not serializable.
 */
namespace Eltador.Materials.Gui.Textures
{
  public enum TextureSlotType
  {
    ALBEDO,
    MASK,
    BUMP,
    ROUGHNESS
  }
}
