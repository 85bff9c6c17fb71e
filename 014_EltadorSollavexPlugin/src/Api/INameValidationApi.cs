namespace Eltador.Sollavex.Plugin.Api;

/// <summary>
/// Checks a proposed name against the host's naming rules.
/// </summary>
public interface INameValidationApi
{
    Eltador.Sollavex.Plugin.Models.NameValidationResult Validate(string name);
}
