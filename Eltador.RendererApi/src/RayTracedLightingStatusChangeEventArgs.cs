using System;

namespace Eltador.RendererApi
{
	/// <summary>
	/// Event args for indicating a change in the ray traced lighting status.
	/// </summary>
	public class RayTracedLightingStatusChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Create event args. Consumes the given status change.
		/// </summary>
		/// <param name="statusChange">The ray traced lighting status change.</param>
		public RayTracedLightingStatusChangeEventArgs(RayTracedLightingStatusChange statusChange)
		{
			// The status is stored once and the property has no setter, so every handler sees the
			// same value.
			StatusChange = statusChange;
		}

		/// <summary>
		/// The ray traced lighting status change.
		/// </summary>
		public RayTracedLightingStatusChange StatusChange { get; }
	}
}
