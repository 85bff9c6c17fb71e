using GlmSharp;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

/// <summary>
/// Represents an ES IES light.
/// </summary>
public record IesLight(VgsId Id, double Brightness, LightBrightnessUnit Unit, dvec3 Color, dmat4 Transform, byte[] IesProfile) : LightBase(Id, Brightness, Unit, Color);
