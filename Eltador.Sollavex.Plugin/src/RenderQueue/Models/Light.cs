/*
 * Immutable light descriptions: a shared base record carries the id, brightness with its unit, and
 * colour, while the spot, point and mesh variants add placement data.
 */
using GlmSharp;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

public record LightBase(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color);

public record SpotLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color, dvec3 Position, dvec3 Direction, double InnerAngle, double OuterAngle)
    : LightBase(Id, Brightness, Unit, Color);

public record PointLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color, dvec3 Position)
    : LightBase(Id, Brightness, Unit, Color);

/// <summary>
/// A mesh light is placed by a transform and refers to tessellation and material ids instead of a
/// single position.
/// </summary>
public record MeshLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color, dmat4 Transform, VgsId TessellationId, VgsId[] MaterialIds)
    : LightBase(Id, Brightness, Unit, Color);
