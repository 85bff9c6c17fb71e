/*
 * Record holding the Eltador root directory and module path.
 */
namespace Eltador;

public record PluginEntryArgs(string EltadorRootDir, string ModulePath);
