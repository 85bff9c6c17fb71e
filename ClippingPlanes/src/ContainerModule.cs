/*
 * Wires the plug-in's services into a Unity container and then creates a few of them early.
 * RegisterTypes maps interfaces to concrete types, most of them as container-controlled
 * singletons. It also adds the IRhinoService passed to the constructor and a preset
 * DisplaySettings as ready-made instances. It picks the document listener by Rhino's major
 * version. Initialize resolves types registered in RegisterTypes, so it depends on that
 * registration having run first.
 */
using System;
using Core;
using Services;
using Microsoft.Practices.Unity;
using Rhino;

namespace ClippingPlanes
{
    public class ContainerModule : ModuleBase
    {
        /// <summary>
        /// Kept from construction so RegisterTypes can register it as an instance; every resolve of
        /// IRhinoService then returns this object rather than one the container builds.
        /// </summary>
        private readonly IRhinoService sharedInstance;

        public ContainerModule(IRhinoService rhinoService)
        {
            sharedInstance = rhinoService;
        }

        public override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            // With no lifetime manager, each resolve builds a new DefaultExportContext, and the
            // property named by this Strings key is injected into it.
            container.RegisterType<ExportContext, DefaultExportContext>(
                new InjectionProperty(Strings.Get(4482)));
            // One ResourceStrings is kept for the container's life, and the method named by this
            // Strings key is called on it when it is built.
            container.RegisterType<IResourceStrings, ResourceStrings>(
                new ContainerControlledLifetimeManager(), new InjectionMethod(Strings.Get(4493)));
            container.RegisterType<IDocumentTracker, DocumentProjectTracker>(new ContainerControlledLifetimeManager());
            container.RegisterType<RhinoInfoBase, RhinoVersionInfo>();
            // This is a named registration, so PluginBase resolves to MetadataProvider only when
            // it is requested under that name.
            container.RegisterType<PluginBase, MetadataProvider>(Strings.Get(4502));
            container.RegisterInstance(sharedInstance);
            container.RegisterType<IViewportSettings, ViewportOverrides>(new ContainerControlledLifetimeManager());
            container.RegisterType<ClippingPlaneSink, RhinoClippingPlaneSink>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGeometryProvider, GeometryProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMaterialProvider, MaterialProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<ObjectIdentityMap>(new ContainerControlledLifetimeManager());
            container.RegisterType<IObjectRegistry, ObjectIdentityMap>();
            // ObjectIdentityMap is registered under two interfaces that both map to its single
            // container-controlled registration, so IObjectRegistry and IIdentityMap resolve to
            // the same instance.
            container.RegisterType<IIdentityMap, ObjectIdentityMap>();
            container.RegisterType<DocumentEventHub>(new ContainerControlledLifetimeManager());
            container.RegisterType<LiveUpdateSettings, RhinoLiveUpdateSettings>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILayerService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IViewProvider, RhinoViewProvider>(new ContainerControlledLifetimeManager());
            // One shared DisplaySettings that sorts by name, with no project grouping and no
            // per-scene sun; every later resolve gets this same object.
            container.RegisterInstance(new DisplaySettings() {SortByName = true, GroupByProject = false, SunPerScene = false});
            container.RegisterType<IProjectNotifier, ProjectViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<INormalizerProvider, FilePathResolverFactory>();
            container.RegisterType<IVideoPathManager, VideoPathManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IRenderOutput, RhinoRenderOutput>(new ContainerControlledLifetimeManager());

            // Rhino 6 and later get the ClippingPlaneSync singleton, while Rhino 5 and earlier get
            // NullClippingPlaneHandler, which is built anew on each resolve.
            if (RhinoApp.Version.Major > 5)
            {
                container.RegisterType<IRhinoDocumentListener, ClippingPlaneSync>(new ContainerControlledLifetimeManager());
            }
            else
            {
                container.RegisterType<IRhinoDocumentListener, NullClippingPlaneHandler>();
            }

            container.RegisterType<AssetInstancePlacer>(new ContainerControlledLifetimeManager());
        }

        public override void Initialize(IUnityContainer container)
        {
            base.Initialize(container);
            // Marks the host as not Revit and sets the Revit user name from a Strings key before
            // the other services are resolved.
            var revitSettings = container.Resolve<IRevitSettings>();
            revitSettings.IsRevit = false;
            var revitUser = container.Resolve<IRevitUser>();
            revitUser.RevitUsername = Strings.Get(2473);
            var documentCache = container.Resolve<IDocumentCache>();
            // Resolving these here makes the container-controlled singletons get built at module
            // start-up, so their constructors run before first use elsewhere.
            var eventHub = container.Resolve<DocumentEventHub>();
            var layerService = container.Resolve<ILayerService>();
            var assetPlacer = container.Resolve<AssetInstancePlacer>();
        }
    }
}
