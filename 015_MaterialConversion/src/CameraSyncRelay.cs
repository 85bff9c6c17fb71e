/*
 * Adapts the camera-setter interface to a camera receiver by passing every SetCamera call
 * unchanged to ReceiveCamera.
 */
using System;

using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	public sealed class CameraSyncRelay : ICameraSetter
	{
		private readonly ICameraReceiver _core;

		public CameraSyncRelay(ICameraReceiver core)
		{
			_core = core;
		}

		public void SetCamera(Guid renderQueueId, SollavexCamera camera)
		{
			_core.ReceiveCamera(renderQueueId, camera);
		}
	}
}
