/*
 * Immutable records describe scene lights: a base holds identifier, brightness with its unit, and
 * color, and each derived kind adds its own geometry, such as position, direction, cone angles or
 * a transform.
 */
using GlmSharp;

using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

/// <summary>
/// Every derived record passes its first four parameters straight to this base, so those fields can
/// be read from any light kind.
/// </summary>
public record class SollavexLightBase(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color);

public record class SollavexSpotLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color,
    dvec3 Position, dvec3 Direction, double InnerAngle, double OuterAngle) : SollavexLightBase(Id, Brightness, Unit, Color);

public record class SollavexPointLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color,
    dvec3 Position) : SollavexLightBase(Id, Brightness, Unit, Color);

public record class SollavexDirectionalLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color,
    dvec3 Direction) : SollavexLightBase(Id, Brightness, Unit, Color);

/// <summary>
/// Record equality compares the array fields here and in the IES record by reference, not element
/// by element.
/// </summary>
public record class SollavexMeshLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color,
    dmat4 Transform, VgsId TessellationId, VgsId[] MaterialIds) : SollavexLightBase(Id, Brightness, Unit, Color);

public record class SollavexIesLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color,
    dmat4 Transform, byte[] IesProfile) : SollavexLightBase(Id, Brightness, Unit, Color);
