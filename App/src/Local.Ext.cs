using System;
using System.Reflection;

namespace App
{
    /// <summary>
    /// Hooks resource and assembly resolution for the app domain once, on first use of the type,
    /// and loads the matching assembly up front.
    /// </summary>
    internal class EmbeddedAssemblyLoader
    {
        private readonly static Assembly satelliteAssembly;
        static EmbeddedAssemblyLoader()
        {
            // Handlers are attached before the load below, so that Assembly.Load can be served by
            // ResolveAssembly from the embedded resource.
            AppDomain.CurrentDomain.ResourceResolve += ResolveResource;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

            var executingAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = GetAssemblyName(executingAssembly);
            satelliteAssembly = Assembly.Load(assemblyName);
        }

        /// <summary>
        /// Forces the class to be loaded and events attached to AppDomain.
        /// </summary>
        internal static void Preload()
        {
            // Do nothing, since the static constructor does all the work.
        }

        /// <summary>
        /// Answers only requests whose name starts with the derived name; returns null for all
        /// others so other resolvers can try.
        /// </summary>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = GetAssemblyName(executingAssembly);
            if (e.Name.StartsWith(assemblyName))
            {
                var requestedAssemblyStream = executingAssembly.GetManifestResourceStream(assemblyName);
                // The resource bytes are decoded before loading, so the raw stream is not a
                // loadable image by itself.
                var bytes = EmbeddedResourceReader.DecodeWithFallback(97, requestedAssemblyStream);
                return Assembly.Load(bytes);
            }
            return null;
        }

        private static string GetAssemblyName(Assembly assembly)
        {
            var name = assembly.FullName;
            var i = name.IndexOf(',');
            if (i >= 0)
            {
                name = name.Substring(0, i);
            }
            return name + '&';
        }

        /// <summary>
        /// Returns the loaded assembly only when it holds a manifest resource with exactly the
        /// requested name; otherwise null.
        /// </summary>
        private static Assembly ResolveResource(object sender, ResolveEventArgs e)
        {
            if (satelliteAssembly != null)
            {
                foreach (var resourceName in satelliteAssembly.GetManifestResourceNames())
                {
                    if (resourceName == e.Name)
                    {
                        return satelliteAssembly;
                    }
                }
                return null;
            }

            return satelliteAssembly;
        }
    }
}
