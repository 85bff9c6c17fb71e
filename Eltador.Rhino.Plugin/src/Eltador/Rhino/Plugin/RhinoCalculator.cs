namespace Eltador.Rhino.Plugin
{
  using System;

  using global::Rhino.Geometry;

  /// <summary>
  /// Angle helpers in Rhino's base plane (XY, Z up).
  /// </summary>
  public static class RhinoCalculator
  {
    /// <summary>
    /// The angle in radians from the Y axis to <paramref name="direction"/> projected into the XY plane,
    /// counter-clockwise positive; e.g. -X gives π/2.
    /// </summary>
    public static double GetAngleToYAxisInBaseplane(Vector3d direction)
    {
      return Math.Atan2(-direction.X, direction.Y);
    }
  }
}
