/*
 * Exposes one void, parameterless call, so any strings it applies come from the implementation and
 * not from the caller.
 */
namespace Eltador.Sollavex.Plugin.Api;

public interface ILocalizationApi
{
    void SetNativeLocalization();
}
