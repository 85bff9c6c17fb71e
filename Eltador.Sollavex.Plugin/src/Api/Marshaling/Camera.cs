/*
 * Mirrors a camera's memory layout with explicit byte offsets, and converts implicitly to the
 * render queue's Camera by copying each field in the same order.
 */
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

/// <summary>
/// Offsets follow from dvec3 being three doubles (24 bytes) and dvec2 being two (16 bytes): 0, 24,
/// 48, 72, then 72 + 16 = 88, for 96 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public readonly struct Camera
{
	[FieldOffset(0)] public readonly dvec3 Position;

	[FieldOffset(24)] public readonly dvec3 Forward;

	[FieldOffset(48)] public readonly dvec3 Up;

	[FieldOffset(72)] public readonly dvec2 ViewPlane;

	[FieldOffset(88)] public readonly double ViewPlaneDistance;

	public Camera(dvec3 position, dvec3 forward, dvec3 up, dvec2 viewPlane, double viewPlaneDistance)
	{
		Position = position;
		Forward = forward;
		Up = up;
		ViewPlane = viewPlane;
		ViewPlaneDistance = viewPlaneDistance;
	}

	public static implicit operator RenderQueue.Models.Camera(Camera camera) => new(
		camera.Position, camera.Forward, camera.Up, camera.ViewPlane, camera.ViewPlaneDistance);
}
