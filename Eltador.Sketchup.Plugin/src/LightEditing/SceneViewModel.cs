namespace LightEditing
{
    using System;
    using System.Windows.Input;
    using System.Windows;

    /// <summary>
    /// View model for the light, sound source and proxy properties.
    /// </summary>
    public class SceneViewModel : ViewModelBase
    {
        private readonly LightSource light;

        private readonly SoundSourceService soundSource;

        private readonly ProxyFileEditor proxy;

        private readonly ICommand createPointLightCommand;

        private readonly ICommand createSpotLightCommand;

        private readonly ICommand createLinearLightCommand;

        private readonly ICommand createRectangularLightCommand;

        private readonly ICommand createDiskLightCommand;

        private readonly ICommand createSoundSourceCommand;

        private readonly ICommand createProxyCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneViewModel"/> class.
        /// </summary>
        /// <param name="light">Manipulator for light features.</param>
        /// <param name="soundSource">Manipulator for sound sources.</param>
        /// <param name="toolHost">Host used to activate tools.</param>
        public SceneViewModel(
            LightSource light,
            SoundSourceService soundSource,
            ToolHost toolHost,
            Func<ChainedTool<PointLightExporter>> pointLightToolFactory,
            Func<ChainedTool<SpotLightExporter>> spotLightToolFactory,
            Func<ChainedTool<LinearLightController>> linearLightToolFactory,
            Func<ChainedTool<RectangularLightExporter>> rectangularLightToolFactory,
            Func<ChainedTool<DiskLightTool>> diskLightToolFactory,
            Func<ComponentImportTool> soundSourceToolFactory,
            ProxyFileEditor proxy,
            ProxyFileProvider proxyFileProvider)
        {
            this.light = light;
            this.soundSource = soundSource;
            this.proxy = proxy;

            // Every placement command goes through the same host, so the new tool is pushed onto
            // that host's single tool stack.
            this.createPointLightCommand = CreateCommand(toolHost, pointLightToolFactory);

            this.createSpotLightCommand = CreateCommand(toolHost, spotLightToolFactory);

            this.createLinearLightCommand = CreateCommand(toolHost, linearLightToolFactory);

            this.createRectangularLightCommand = CreateCommand(toolHost, rectangularLightToolFactory);

            this.createDiskLightCommand = CreateCommand(toolHost, diskLightToolFactory);

            this.createSoundSourceCommand = CreateCommand(toolHost, soundSourceToolFactory);

            // Unlike the light and sound commands, this one pushes no tool; it only runs the proxy
            // file selection. It is always enabled.
            this.createProxyCommand = new RelayCommand2(
              _ =>
                {
                    proxyFileProvider.SelectProxyFile();
                },
              _ => true);
        }

        /// <summary>
        /// Gets the light to be exposed.
        /// </summary>
        public LightSource Light
        {
            get
            {
                return this.light;
            }
        }

        /// <summary>
        /// Gets the sound source to be exposed.
        /// </summary>
        public SoundSourceService SoundSource
        {
            get
            {
                return this.soundSource;
            }
        }

        /// <summary>
        /// Gets the proxy to be exposed.
        /// </summary>
        public ProxyFileEditor Proxy
        {
            get
            {
                return this.proxy;
            }
        }

        /// <summary>
        /// Gets the create point light command.
        /// </summary>
        public ICommand CreatePointLightCommand
        {
            get
            {
                return this.createPointLightCommand;
            }
        }

        /// <summary>
        /// Gets the create spot light command.
        /// </summary>
        public ICommand CreateSpotLightCommand
        {
            get
            {
                return this.createSpotLightCommand;
            }
        }

        /// <summary>
        /// Gets the create linear light command.
        /// </summary>
        public ICommand CreateLinearLightCommand
        {
            get
            {
                return this.createLinearLightCommand;
            }
        }

        /// <summary>
        /// Gets the create rectangular light command.
        /// </summary>
        public ICommand CreateRectangularLightCommand
        {
            get
            {
                return this.createRectangularLightCommand;
            }
        }

        /// <summary>
        /// Gets the create disk light command.
        /// </summary>
        public ICommand CreateDiskLightCommand
        {
            get
            {
                return this.createDiskLightCommand;
            }
        }

        /// <summary>
        /// Gets the create sound source command.
        /// </summary>
        public ICommand CreateSoundSourceCommand
        {
            get
            {
                return this.createSoundSourceCommand;
            }
        }

        /// <summary>
        /// Gets the create proxy command.
        /// </summary>
        public ICommand CreateProxyCommand
        {
            get
            {
                return this.createProxyCommand;
            }
        }

        /// <summary>
        /// Each factory is called on every execution, so a fresh tool is pushed each time and no
        /// tool instance is shared. The Func&lt;ChainedTool&lt;...&gt;&gt; arguments fit this
        /// Func&lt;ToolBase2&gt; parameter only through Func's covariant result type.
        /// </summary>
        private static RelayCommand2 CreateCommand(ToolHost toolHost, Func<ToolBase2> toolItemFactory)
        {
            return new RelayCommand2(
              _ => toolHost.ToolStack.PushTool(toolItemFactory()),
              _ => true);
        }
    }
}
