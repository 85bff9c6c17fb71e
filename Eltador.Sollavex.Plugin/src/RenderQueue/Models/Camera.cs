/*
 * Immutable camera description: position, orientation vectors, view-plane size and its distance.
 */
using GlmSharp;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models;

public record Camera(dvec3 Position, dvec3 Forward, dvec3 Up, dvec2 ViewPlane, double ViewPlaneDistance);
