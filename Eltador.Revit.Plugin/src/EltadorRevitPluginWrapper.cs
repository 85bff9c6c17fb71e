/*
 * Loads the real plugin assembly into its own AssemblyLoadContext and forwards Revit's startup and
 * shutdown calls to an instance created from it. The context resolves managed and unmanaged
 * dependencies with an AssemblyDependencyResolver rooted at this wrapper's assembly location.
 * Anything that resolver cannot place is left to the default context.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

using System;
using System.Reflection;
using System.Runtime.Loader;

namespace Eltador.Revit.Plugin
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    [Journaling(JournalingMode.UsingCommandData)]
    public class EltadorRevitPluginWrapper : IExternalApplication
    {
        /// <summary>
        /// The static constructor runs before this initializer, so EltadorPluginAssembly is
        /// already set here.
        /// </summary>
        private readonly IExternalApplication _application = (IExternalApplication)EltadorPluginAssembly.CreateInstance(typeof(EltadorRevitPlugin).FullName);

        public static Assembly EltadorPluginAssembly { get; }

        /// <summary>
        /// Loads the plugin assembly by name into the new context. EltadorRevitPlugin is used here
        /// only for its name, so the instance created comes from the copy in that context and is
        /// reached only through IExternalApplication.
        /// </summary>
        static EltadorRevitPluginWrapper()
        {
            var context = new PluginLoadContext(new Uri(typeof(EltadorRevitPluginWrapper).Assembly.Location).LocalPath);
            EltadorPluginAssembly = context.LoadFromAssemblyName(typeof(EltadorRevitPlugin).Assembly.GetName());
        }

        public Result OnStartup(UIControlledApplication application)
        {
            return _application.OnStartup(application);
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return _application.OnShutdown(application);
        }

        private class PluginLoadContext : AssemblyLoadContext
        {
            private readonly AssemblyDependencyResolver _resolver;

            /// <summary>
            /// The context is named after the namespace and created as non-collectible (false), so
            /// it cannot be unloaded.
            /// </summary>
            public PluginLoadContext(string path) : base(nameof(Eltador), false)
            {
                _resolver = new AssemblyDependencyResolver(path);
            }

            /// <summary>
            /// Returning null hands the request to the default context, so only assemblies that the
            /// resolver finds are loaded here.
            /// </summary>
            protected override Assembly Load(AssemblyName assemblyName)
            {
                var assemblyPath = _resolver.ResolveAssemblyToPath(assemblyName);
                if (assemblyPath == null)
                {
                    return null;
                }

                return LoadFromAssemblyPath(assemblyPath);
            }

            /// <summary>
            /// IntPtr.Zero likewise falls back to the default native library lookup.
            /// </summary>
            protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
            {
                var libraryPath = _resolver.ResolveUnmanagedDllToPath(unmanagedDllName);
                if (libraryPath == null)
                {
                    return IntPtr.Zero;
                }

                return LoadUnmanagedDllFromPath(libraryPath);
            }
        }
    }
}
