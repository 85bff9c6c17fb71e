/*
 * Exception that carries the native EltadorResult together with its message. ToString appends a
 * line "ApiResult: " followed by that result's enum name.
 */
using System;

namespace Eltador.RendererApi
{
    public class EltadorInitializationException : Exception
    {
        private readonly EltadorResult _apiResult;

        public EltadorInitializationException(EltadorResult apiResult, string message) : base(message)
        {
            _apiResult = apiResult;
        }

        public override string ToString()
        {
            return base.ToString() + "\nApiResult: " + _apiResult.ToString();
        }
    }
}
