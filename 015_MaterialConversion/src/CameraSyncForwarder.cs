using System;

using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
	/// <summary>
	/// Forwards a camera only when the render queue reports a normal Sollavex camera; other
	/// cameras are dropped.
	/// </summary>
	public sealed class CameraSyncForwarder : ICameraReceiver
	{
		private readonly ICameraReceiver _core;
		private readonly IRefreshGate _eltadorLink;

		public CameraSyncForwarder(ICameraReceiver core, IRefreshGate eltadorLink)
		{
			_core = core;
			_eltadorLink = eltadorLink;
		}

		public void ReceiveCamera(Guid renderQueueId, SollavexCamera camera)
		{
			if (_eltadorLink.IsSollavexCameraNormal(renderQueueId))
			{
				_core.ReceiveCamera(renderQueueId, camera);
			}
		}
	}
}
