using GlmSharp;

namespace Eltador.Sollavex.Plugin.Models;

/// <summary>
/// Represents the relative 3d position of the virtual camera in a cad environment. 
/// </summary>
/// <param name="ViewMatrix">The matrix containing translation, rotation and scale.</param>
/// <param name="Projection">The projection type of the camera.</param>
/// <param name="PerspectiveDistance">The distance of the camera to the viewing plane.</param>
/// <param name="ClipRect">The clipping rectangle of the viewport. X: left, Y: bottom, Z: right, W: top.</param>
public record ViewData(dmat4x3 ViewMatrix, Projection Projection, double PerspectiveDistance, dvec4 ClipRect);
