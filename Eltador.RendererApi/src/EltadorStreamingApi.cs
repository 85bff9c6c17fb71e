/*
 * Forwards streaming calls to the native API with the shared handle's instance. Each method runs
 * the result through HandleResult, tagged with its own name, and returns the same result to the
 * caller.
 */
using GlmSharp;
using System;

namespace Eltador.RendererApi
{
	internal class EltadorStreamingApi : IEltadorStreamingApi
	{
		private readonly IEltadorApiHandle _eltadorHandle;

		public EltadorStreamingApi(IEltadorApiHandle eltadorHandle)
		{
			_eltadorHandle = eltadorHandle;
		}

		/// <summary>
		/// The handle filled in by the native call identifies this context for later
		/// GetStreamInformation and StopStreaming calls.
		/// </summary>
		public EltadorResult StartStreaming(EltadorStreamingConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, IntPtr userData, out EltadorStreamingHandle handle)
		{
			var result = _eltadorHandle.Api.Eltador_StartStreaming(_eltadorHandle.Instance, config, callback, userData, out handle);
			_eltadorHandle.HandleResult(result, nameof(StartStreaming));
			return result;
		}

		public EltadorResult GetStreamInformation(EltadorStreamingHandle handle, out EltadorStreamInformation info)
		{
			var result = _eltadorHandle.Api.Eltador_GetStreamInformation(_eltadorHandle.Instance, handle, out info);
			_eltadorHandle.HandleResult(result, nameof(GetStreamInformation));
			return result;
		}

		public EltadorResult StopStreaming(EltadorStreamingHandle handle)
		{
			var result = _eltadorHandle.Api.Eltador_StopStreaming(_eltadorHandle.Instance, handle);
			_eltadorHandle.HandleResult(result, nameof(StopStreaming));
			return result;
		}

		/// <summary>
		/// Unlike the other calls, this one takes no streaming handle, only the instance, a frame
		/// config, a callback and user data.
		/// </summary>
		public EltadorResult GetSingleFrame(EltadorSingleFrameConfig config, EltadorAPI.EltadorStreamingCallbackProc callback, IntPtr userData)
		{
			var result = _eltadorHandle.Api.Eltador_GetSingleFrame(_eltadorHandle.Instance, config, callback, userData);
			_eltadorHandle.HandleResult(result, nameof(GetSingleFrame));
			return result;
		}

    }
}
