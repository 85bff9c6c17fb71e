/*
 * A Rhino plug-in that builds a Unity dependency-injection container when it is constructed, logs
 * its startup steps, and resolves every command and service from that container. Rhino constructs
 * it, then calls CreateCommands and OnLoad, calls WriteDocument and ReadDocument on save and open,
 * and calls OnShutdown, which logs and disposes the container. Video paths are stored in the .3dm
 * file as one named ArchivableDictionary. Each entry in it maps a path name to that path's
 * serialized text, and reading the file replaces the whole set.
 */
namespace ClippingPlanes {
    using System;
    using System.Collections.Generic;
    using Eltador.VideoRecording;
    using Microsoft.Practices.Unity;
    using Rhino;
    using Rhino.Collections;
    using Rhino.FileIO;
    using Rhino.PlugIns;
    
    ///<summary>
    /// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
    /// class. DO NOT create instances of this class yourself. It is the
    /// responsibility of Rhino to create an instance of this class.</para>
    ///</summary>
    public class EltadorVideoPathsPlugIn : PlugIn {
        
        ///<summary>Key used to write Eltador VideoPath dictionary into a Rhino document</summary>
        private const string VideoPathsKey = "Eltador.VideoPaths";
        
        /// <summary>
        /// Created in the constructor and disposed in OnShutdown. Every command and service comes
        /// from here, so nothing should be resolved after shutdown.
        /// </summary>
        private readonly IUnityContainer container;
        
        public EltadorVideoPathsPlugIn() {
            this.container = new UnityContainer();
            // Must run after the container is assigned, because SetUpContainer registers into it.
            this.SetUpContainer();
        }
        
        private IUnityContainer Container {
            get {
                return this.container;
            }
        }
        
        public override PlugInLoadTime LoadTime {
            get {
                // Rhino loads the plug-in when it starts, not when one of its commands is first
                // used.
                return PlugInLoadTime.AtStartup;
            }
        }
        
        /// <summary>
        /// Sets up logging and registers the types in the IoC container.
        /// </summary>
        private void SetUpContainer() {
            RhinoApp.WriteLine(Strings.ReadString(586));
            IntPtr mainWindowHandle = RhinoApp.MainWindowHandle();
            // Flags.Initialize runs before the logger is created, and the default log is set
            // before the try block so that any failure in registration can be logged.
            Flags.Initialize();
            Logger logger = Flags.CreateLogger(Strings.ReadString(645));
            logger.AddAppender(new RhinoConsoleAppender());
            ExportLog log = LogFactory.GetLog<EltadorVideoPathsPlugIn>(logger);
            ErrorReporter.LogInfo(log, Strings.ReadString(682));
            Flags.SetDefaultLog(log);
            try {
                IPluginPaths paths = new IPluginPaths();
                ErrorReporter.LogInfo(log, string.Format(Strings.ReadString(731), paths.RootPath));
                RhinoVersionInfo versionInfo = new RhinoVersionInfo(paths);
                ErrorReporter.LogInfo(log, string.Format(Strings.ReadString(776), versionInfo.ReadBuildStamp()));
                ErrorReporter.LogInfo(log, string.Format(Strings.ReadString(817), versionInfo.FormatVersion()));
                ContainerModule module = new ContainerModule(logger);
                // The window handle is read before the try block and registered as an instance, so
                // resolved types can take it as a dependency.
                Container.RegisterInstance(mainWindowHandle);
                // Types are registered, then instances, and only then are Link and Initialize
                // called, so those two steps run against the full set of registrations.
                module.RegisterTypes(Container);
                module.RegisterInstances(Container);
                module.Link(Container);
                module.Initialize(Container);
                ErrorReporter.LogInfo(log, Strings.ReadString(854));
            }
            catch (Exception exception) {
                // The exception is logged at Error level and then rethrown, so the constructor
                // fails with the original exception.
                ErrorReporter.LogException(log, exception, Strings.ReadString(897), LogLevel.Error);
                throw;
            }
        }
        
        ///<summary>Registers the plug-in commands with Rhino.</summary>
        protected override void CreateCommands() {
            // Each command is resolved so that its constructor dependencies come from the
            // container. Unity throws a ResolutionFailedException if any of them cannot be built.
            this.RegisterCommand(Container.Resolve<RenderSyncCommand>());
            this.RegisterCommand(Container.Resolve<ToggleHostSyncCommand>());
            this.RegisterCommand(Container.Resolve<TimeOfDayModeCommand>());
            this.RegisterCommand(Container.Resolve<LightingModeCommand>());
            this.RegisterCommand(Container.Resolve<FirstLocalizedOption>());
            this.RegisterCommand(Container.Resolve<ExportFormatOption>());
            this.RegisterCommand(Container.Resolve<PageSizeOption>());
            this.RegisterCommand(Container.Resolve<ProjectionModeCommand>());
            this.RegisterCommand(Container.Resolve<SecondLocalizedOption>());
            this.RegisterCommand(Container.Resolve<ViewModeOption>());
            this.RegisterCommand(Container.Resolve<UnitOption>());
            this.RegisterCommand(Container.Resolve<ScaleOption>());
            this.RegisterCommand(Container.Resolve<LayerOption>());
            this.RegisterCommand(Container.Resolve<ExposureModeCommand>());
            this.RegisterCommand(Container.Resolve<SkyModeCommand>());
            this.RegisterCommand(Container.Resolve<ShadowModeCommand>());
            this.RegisterCommand(Container.Resolve<ResolutionModeCommand>());
            this.RegisterCommand(Container.Resolve<ReflectionModeCommand>());
            this.RegisterCommand(Container.Resolve<ToggleLiveUpdatesCommand>());
            this.RegisterCommand(Container.Resolve<CaptureViewCommand>());
        }
        
        ///<summary>Called when the plug-in is being loaded.</summary>
        protected override LoadReturnCode OnLoad(ref string errorMessage) {
            // The DependencyOverride supplies this plug-in for any PlugIn-typed parameter of
            // PluginUpdater. Execute finishes before Success is returned, and any exception it
            // throws propagates out of OnLoad.
            Container.Resolve<PluginUpdater>(new DependencyOverride<PlugIn>(this)).Execute();
            return LoadReturnCode.Success;
        }
        
        protected override void OnShutdown() {
            base.OnShutdown();
            // Logging resolves IRhinoService from the container, so it must happen before the
            // container is disposed on the next line.
            ErrorReporter.LogInfo(LogFactory.GetLog<EltadorVideoPathsPlugIn>(Container.Resolve<IRhinoService>()), Strings.ReadString(952));
            Flags.DisposeContainer(Container);
        }
        
        protected override bool ShouldCallWriteDocument(Rhino.FileIO.FileWriteOptions options) {
            // Returning true means WriteDocument runs on every save, and it writes an empty named
            // dictionary when there are no paths.
            return true;
        }
        
        /// <summary>
        /// Writes the current scene's video paths into the document file.
        /// </summary>
        protected override void WriteDocument(Rhino.RhinoDoc doc, Rhino.FileIO.BinaryArchiveWriter archive, Rhino.FileIO.FileWriteOptions options) {
            Rhino.Collections.ArchivableDictionary dictionary = new Rhino.Collections.ArchivableDictionary {
                Name = Strings.ReadString(1005)};
            // The cast requires the registered VideoPathService to be a VideoPathManager; any
            // other type throws an InvalidCastException.
            foreach (VideoPath path in ((VideoPathManager)Container.Resolve<VideoPathService>()).GetVideoPaths()) {
                // Set overwrites an existing key, so for two paths with the same name only the
                // later one is saved.
                dictionary.Set(path.Name, path.Serialize());
            }
            archive.WriteDictionary(dictionary);
        }
        
        ///<summary>Reads the document (.3dm) file.</summary>
        protected override void ReadDocument(Rhino.RhinoDoc doc, Rhino.FileIO.BinaryArchiveReader archive, Rhino.FileIO.FileReadOptions options) {
            Rhino.Collections.ArchivableDictionary dictionary = archive.ReadDictionary();
            // A dictionary with any other name is ignored, and the paths already loaded stay as
            // they are.
            if ((dictionary.Name == Strings.ReadString(1005))) {
                VideoPathManager manager = Container.Resolve<VideoPathService>() as VideoPathManager;
                Dictionary<string, VideoPath> videoPaths = new Dictionary<string, VideoPath>();
                foreach (string key in dictionary.Keys) {
                    // The dictionary key is not used. The name comes from the deserialized path,
                    // and Add throws if two entries deserialize to the same name.
                    VideoPath path = VideoPath.Deserialize(dictionary[key].ToString());
                    videoPaths.Add(path.Name, path);
                }
                // ReplaceAll is called only after every entry has been parsed, so a failure
                // partway through leaves the manager unchanged.
                manager.ReplaceAll(videoPaths);
            }
        }
    }
}
