/*
 * Loads an assembly carried as a manifest resource inside the executing assembly, and serves
 * resource and assembly lookups from it. The static constructor registers both AppDomain resolve
 * handlers and then loads the assembly under the name "<simple name>&". No file has that name, so
 * the load goes through OnResolveAssembly. That handler reads the resource of the same name,
 * decodes it and loads the bytes. The result is kept in bundledAssembly, which OnResolveResource
 * consults afterwards.
 */
using System;
using System.Reflection;

namespace RubyInterop
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str){}
    }
    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly bundledAssembly;

        static EmbeddedAssemblyLoader()
        {
            // The handlers must be attached before the Assembly.Load below, or that load could not
            // be resolved and the type initializer would fail.
            AppDomain.CurrentDomain.ResourceResolve += OnResolveResource;
            AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;

            // Name of the current assembly followed by '&'
            Assembly a = Assembly.GetExecutingAssembly();
            string resourceName = GetName(a);

            bundledAssembly = Assembly.Load(resourceName);
        }

        /// <summary>
        /// The body is empty; calling it only forces the static constructor, and with it the
        /// embedded load, to run at a chosen point.
        /// </summary>
        internal static void Initialize()
        {
        }

        static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            var resourceName = GetName(currentAssembly);

            // A prefix match, because the requested name may carry version, culture and key parts
            // after the simple name.
            if(args.Name.StartsWith(resourceName))
            {
                var stream = currentAssembly.GetManifestResourceStream(resourceName);
                var buffer = PayloadDecoder.DecodeWithFallback(97L, stream);
                return Assembly.Load(buffer);
            }
            return null;
        }

        private static string GetName(Assembly currentAssembly)
        {
            var name = currentAssembly.FullName;
            var i = name.IndexOf(',');
            if (i >= 0)
            {
                name = name.Substring(0, i);
            }
            return name + '&';
        }

        static Assembly OnResolveResource(object sender, ResolveEventArgs args)
        {
            // While the static constructor is still running, bundledAssembly is null and every
            // request resolves to null.
            if(bundledAssembly != null)
            {
                // Returns the bundled assembly only when one of its manifest resource names
                // matches the requested name exactly.
                foreach(var c in bundledAssembly.GetManifestResourceNames())
                {
                    if(c == args.Name)
                    {
                        return bundledAssembly;
                    }
                }
                return null;
            }
            return bundledAssembly;
        }
    }
}
