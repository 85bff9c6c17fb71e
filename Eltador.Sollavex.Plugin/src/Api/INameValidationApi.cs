/*
 * Validates a name string and returns the marshaling-layer NameValidationResult directly, without
 * converting it to a model type.
 */
namespace Eltador.Sollavex.Plugin.Api;

public interface INameValidationApi
{
    Eltador.Sollavex.Plugin.Api.Marshaling.NameValidationResult Validate(string name);
}
