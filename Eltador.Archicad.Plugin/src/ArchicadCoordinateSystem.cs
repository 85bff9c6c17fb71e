/*
 * Provides fixed rotation and transform matrices between Archicad's world axes and the program's
 * own axes.
 */
using GlmSharp;

namespace Eltador.Archicad.Plugin
{
  public static class ArchicadCoordinateSystem
  {
    #region constants

    public static dmat3 WorldRotation { get; } = new dmat3(dvec3.UnitX,-dvec3.UnitZ,dvec3.UnitY);

    public static dmat4 WorldTransformation { get; } = new dmat4(WorldRotation);

    #endregion constants

  }
}
