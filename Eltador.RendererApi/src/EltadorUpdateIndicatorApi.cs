/*
 * Forwards the update-indicator toggle to the native API with the shared handle's instance,
 * reports the result through HandleResult and returns it unchanged.
 */
using GlmSharp;

namespace Eltador.RendererApi
{
	internal class EltadorUpdateIndicatorApi : IEltadorUpdateIndicatorApi
	{
		private readonly IEltadorApiHandle _eltadorHandle;

		public EltadorUpdateIndicatorApi(IEltadorApiHandle eltadorHandle)
		{
			_eltadorHandle = eltadorHandle;
		}

		public EltadorResult ShowUpdateIndicator(bool showUpdateIndicator)
		{
			EltadorResult result = _eltadorHandle.Api.Eltador_ShowUpdateIndicator(_eltadorHandle.Instance, showUpdateIndicator);
			_eltadorHandle.HandleResult(result, nameof(ShowUpdateIndicator));
			return result;
		}
    }
}
