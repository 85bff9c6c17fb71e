/*
 * Wraps the native section-plane calls: each method passes the handle's instance to the native
 * function, reports the result through HandleResult and returns it unchanged.
 */
using GlmSharp;

namespace Eltador.RendererApi
{
	internal class EltadorSectionPlanesApi : IEltadorSectionPlanesApi
	{
		private readonly IEltadorApiHandle _eltadorHandle;

		public EltadorSectionPlanesApi(IEltadorApiHandle eltadorHandle)
		{
			_eltadorHandle = eltadorHandle;
		}

		public EltadorResult SetSectionPlanes(vec4[] planeData)
		{
			// The plane count comes from the array length, so a null array throws here before any
			// native call.
			var result = _eltadorHandle.Api.Eltador_SetSectionPlanes(_eltadorHandle.Instance, planeData.Length, planeData);
			_eltadorHandle.HandleResult(result, nameof(SetSectionPlanes));
			return result;
		}

		public EltadorResult RemoveAllSectionPlanes()
		{
			var result = _eltadorHandle.Api.Eltador_RemoveAllSectionPlanes(_eltadorHandle.Instance);
			_eltadorHandle.HandleResult(result, nameof(RemoveAllSectionPlanes));
			return result;
		}
    }
}
