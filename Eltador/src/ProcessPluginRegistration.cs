/*
 * Records each plugin registered in the process under a lock. When plugins are already registered,
 * both the new plugin's logger and each earlier one's get a critical entry, but registration still
 * proceeds.
 */
namespace Eltador;

public static class ProcessPluginRegistration
{
    public static void RegisterPlugin(string name, ILogger logger)
    {
        lock (RegisterLock)
        {
            foreach (RegisteredPlugin registeredPlugin in RegisteredPlugins)
            {
                registeredPlugin.Logger.LogCritical("Registering other plugin in process: " + name + ".");
                logger.LogCritical("Plugin already registered in process: " + registeredPlugin.Name + ".");
            }

            RegisteredPlugins.Add(new RegisteredPlugin(name, logger));
        }
    }

    private static readonly object RegisterLock = new object();

    private static readonly List<RegisteredPlugin> RegisteredPlugins = new List<RegisteredPlugin>();

    private record RegisteredPlugin(string Name, ILogger Logger);
}
