namespace Eltador;

/// <summary>
/// Provides common environment settings used throughout the application to maintain consistency.
/// </summary>
public static class EnvironmentSettings
{
    /// <summary>
    /// Evaluated once at type load and cached for the process lifetime.
    /// </summary>
    public static bool IsMacOs { get; } = OperatingSystem.IsMacOS();
    /// <summary>
    /// Detects the Mono runtime by the presence of its marker type.
    /// </summary>
    public static bool IsMono { get; } = Type.GetType("Mono.Runtime") is not null;
    public static bool IsMacOsAndMono { get; } = IsMacOs && IsMono;
}
