/*
 * Checks a skybox file path through the renderer's utilities API. Null or empty paths are rejected
 * up front, and any other path is accepted when the API scope offers no utilities API.
 */
using Eltador.RendererApi;

namespace Eltador.EltadorSettings
{
    public class SkyboxValidator
    {
        private readonly IEltadorInstance _instance;
        public SkyboxValidator(IEltadorInstance instance)
        {
            _instance = instance;
        }

        public bool ValidateSkyboxFile(string skyboxFile)
        {
            if (string.IsNullOrEmpty(skyboxFile))
            {
                return false;
            }

            using (var apiScope = _instance.BeginApiScope())
            {
                if (apiScope.TryGetUtilitiesApi(out var utilitiesApi))
                {
                    return utilitiesApi.ValidateSkyboxFile(skyboxFile);
                }
            }
            return true;
        }
    }
}
