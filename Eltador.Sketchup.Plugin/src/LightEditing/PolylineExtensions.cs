/*
 * Draws a 2D polyline shifted by offsetX and offsetY, built in a new double-precision array so the
 * input points stay unchanged.
 */
using GlmSharp;

namespace LightEditing
{
  internal static class PolylineExtensions
  {
    public static void OffsetPolyline(this Canvas canvas, vec2[] points, double offsetX, double offsetY)
    {
      dvec2[] offsetPoints = new dvec2[points.Length];
      for (int i = 0; i < points.Length; i++)
      {
        offsetPoints[i] = new dvec2(points[i].x + offsetX, points[i].y + offsetY);
      }
      canvas.Draw2D(offsetPoints);
    }
  }
}
