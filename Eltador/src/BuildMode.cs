namespace Eltador;

/// <summary>
/// How this assembly was built: its configuration and the runtime family it targets.
/// </summary>
public static class BuildMode
{
#if DEBUG
    public const bool IsDebug = true;
    public const string Configuration = "Debug";
#else
    public const bool IsDebug = false;
    public const string Configuration = "Release";
#endif

#if NETCOREAPP
    public const bool IsNetCore = true;
#else
    public const bool IsNetCore = false;
#endif
}
