/*
 * Bump map kinds; Undefined, the zero value, is the default.
 */
namespace Eltador.Rhino.Plugin.Materials
{
  public enum BumpMapKind
  {
    Undefined,
    Bump,
    Normal,
    Displacement,
  }
}
