/*
 * Hosts the plugin's dependency container and drives its lifetime. The constructor creates the
 * logger factory, registers it in the container, binds global event handling and installs an
 * assembly-resolve hook for three library assemblies. StartupAsync registers the CAD host's
 * service objects and logs host details. It then runs the Bootstrapper against the same container
 * in the fixed order RegisterTypes, Initialize, Link, Load. ShutdownAsync resolves the host
 * environment again and hands the container to EltadorPlugin.Shutdown, so it relies on
 * StartupAsync having registered that environment first.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.IO;
using Unity;

namespace Eltador.Proxy.Plugin
{
    public class EltadorProxyPlugin : IProxyPlugin
    {
        /// <summary>
        /// Created with the instance and shared by startup, the bootstrapper and shutdown;
        /// everything the plugin resolves comes from this one container.
        /// </summary>
        private readonly IUnityContainer _container = new UnityContainer();
        private readonly ILogger _logger;

        public ILoggerFactory LoggerFactory { get; }

        public EltadorProxyPlugin(string logDirectoryName)
        {
            LoggerFactory = EltadorPlugin.CreateLoggerFactory(logDirectoryName);
            _logger = LoggerFactory.CreateLogger<EltadorProxyPlugin>();
            _logger.LogInformation("Plugin initializing...");

            // Registered before startup so types built from the container can take the logger
            // factory as a dependency.
            _container.RegisterInstance(LoggerFactory);

            EltadorPlugin.BindToGlobalEvents(_logger);

            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
        }

        private Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            bool IsCompatible(Version actual, Version expected) => actual.Major == expected.Major && actual >= expected;

            var assemblyName = new AssemblyName(args.Name);
            if (assemblyName.Version != null)
            {
                switch (assemblyName.Name)
                {
                    case "System.Collections.Immutable":
                    case "System.Reflection.Metadata":
                    case "System.Memory":
                        // Loading by simple name drops the requested version, so whichever version
                        // the runtime finds is checked below.
                        var assembly = Assembly.Load(assemblyName.Name);
                        if (assembly != null && IsCompatible(assembly.GetName().Version, assemblyName.Version))
                        {
                            _logger.LogInformation("Assembly " + args.Name + " resolved to " + assembly.FullName);
                            return assembly;
                        }

                        break;
                }
            }

            return null;
        }

        public Task StartupAsync(ICad cad)
        {
            // Must come first, because ICadEnvironment is only resolvable once the host objects
            // are registered here.
            RegisterCadTypes(cad);
            var cadEnvironment = _container.Resolve<ICadEnvironment>();
            LogCadInfo(cadEnvironment);

            var bootstrapper = new Bootstrapper();
            bootstrapper.RegisterTypes(_container);
            bootstrapper.Initialize(_container);
            bootstrapper.Link(_container);
            // Runs after Link and before Load, reading the renderer version through the container
            // the bootstrapper has just filled.
            LogRendererInfo();
            bootstrapper.Load(_container);

            // prevent overly eager object tree optimizations of a smart garbage collector
            GCHandle.Alloc(this);

            _logger.LogInformation("Proxy plugin started.");

            return Task.FromResult(0);
        }

        private void LogCadInfo(ICadEnvironment cadEnvironment)
        {
            _logger.LogInformation(cadEnvironment.HostName + " plugin starting...");
            var directories = new ApplicationDirectories();
            _logger.LogInformation("AppDomain: " + AppDomain.CurrentDomain.FriendlyName);
            _logger.LogInformation("Eltador directory: " + directories.RootPath);
            var productVersionReader = new ProductVersionReader(directories);
            _logger.LogInformation("Eltador version: " + productVersionReader.ReadVersion());
            _logger.LogInformation(cadEnvironment.HostName + " version: " + cadEnvironment.HostVersion);
        }

        private void LogRendererInfo()
        {
            var reader = _container.Resolve<IRendererVersionReader>();
            _logger.LogInformation("Renderer version: " + reader.ReadVersion());
        }

        /// <summary>
        /// Each host object is registered as a singleton instance under its property's declared
        /// type, which is how ICadEnvironment and the other host interfaces are resolved later.
        /// </summary>
        private void RegisterCadTypes(ICad cad)
        {
            _container.RegisterInstance(cad.Environment);
            _container.RegisterInstance(cad.Configuration);
            _container.RegisterInstance(cad.License);
            _container.RegisterInstance(cad.Assets);
            _container.RegisterInstance(cad.Sound);
            _container.RegisterInstance(cad.UploadManagement);
            _container.RegisterInstance(cad.Settings);
            _container.RegisterInstance(cad.FeedbackDialog);
            _container.RegisterInstance(cad.AboutDialog);
            _container.RegisterInstance(cad.RenderingSync);
            _container.RegisterInstance(cad.Documents);
            _container.RegisterInstance(cad.EmbeddedData);
            _container.RegisterInstance(cad.Views);
            _container.RegisterInstance(cad.StoredRenderings);
            _container.RegisterInstance(cad.Materials);
            _container.RegisterInstance(cad.SiteLocations);
            _container.RegisterInstance(cad.CustomObjects);
        }

        /// <summary>
        /// Resolving ICadEnvironment fails if StartupAsync has not registered it, so shutdown
        /// assumes a completed startup.
        /// </summary>
        public Task ShutdownAsync()
        {
            var cadEnvironment = _container.Resolve<ICadEnvironment>();
            _logger.LogInformation("Shutting down " + cadEnvironment.HostName + " plugin");

            EltadorPlugin.Shutdown(_container);

            return Task.FromResult(0);
        }
    }
}
