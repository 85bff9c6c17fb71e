/*
 * Validates a name by pinning it, with null treated as empty, and passing a span of its characters
 * to the native validator, whose result is returned unchanged.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    public class NameValidationApi : INameValidationApi
    {
        public unsafe NameValidationResult Validate(string name)
        {
            name ??= string.Empty;

            fixed (char* namePtr = name)
            {
                var nameSpan = new UnmanagedSpan<char>(namePtr, name.Length);
                return NativeNameValidationApi.Validate(in nameSpan);
            }
        }
    }
}
