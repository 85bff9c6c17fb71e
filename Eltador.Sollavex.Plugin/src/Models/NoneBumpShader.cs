/*
 * Marshals to a None-tagged bump shader with zero strength and a default image.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Models
{
    public class NoneBumpShader : IBumpShader
    {
        public BumpShader Marshal()
        {
            return new BumpShader(BumpShaderType.None, 0, default);
        }
    }
}
