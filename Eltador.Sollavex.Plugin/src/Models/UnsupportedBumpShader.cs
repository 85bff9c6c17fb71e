/*
 * Marshals to an Unsupported-tagged bump shader with zero strength and a default image.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Models
{
    public class UnsupportedBumpShader : IBumpShader
    {
        public BumpShader Marshal()
        {
            return new BumpShader(BumpShaderType.Unsupported, 0, default);
        }
    }
}
