namespace Eltador.Sollavex.Plugin.Api.Marshaling;

/// <summary>
/// The host's plug-in library that the P/Invoke bindings of this namespace import from.
/// </summary>
public static class NativeScriptApi
{
    public const string LibName = "EltadorVWXXXX.vlb";
}
