/*
 * Holds the app's services as public properties that the Unity container fills by property
 * injection, because each one is marked [Dependency]. Unity sets them after the constructor runs,
 * when the object is resolved or built up through the container. If the class is created with new,
 * they stay null.
 */
#region using

using Unity;

#endregion

namespace MaterialConversion
{
    public class AppServices : StartupService
    {
        [Dependency]
        public IFormatter Debug { get; set; }

        [Dependency]
        public ConfigService Configuration { get; set; }

        [Dependency]
        public LicenseNotifierBase License { get; set; }

        [Dependency]
        public EnvironmentService Environment { get; set; }

        [Dependency]
        public IAssetService Assets { get; set; }

        [Dependency]
        public SoundService Sound { get; set; }

        [Dependency]
        public UploadService UploadManagement { get; set; }

        [Dependency]
        public AppSettings Settings { get; set; }

        /// <summary>
        /// This property is typed as AsyncEventSourceBase rather than as a concrete class, so the
        /// container needs a registration for that type to resolve it.
        /// </summary>
        [Dependency]
        public AsyncEventSourceBase FeedbackDialog { get; set; }

        [Dependency]
        public Dialog AboutDialog { get; set; }

        [Dependency]
        public RenderSynchronizer RenderingSync { get; set; }

        [Dependency]
        public DocumentStore Documents { get; set; }

        [Dependency]
        public EmbeddedResources EmbeddedData { get; set; }

        [Dependency]
        public ViewRegistry Views { get; set; }

        [Dependency]
        public RenderingStore StoredRenderings { get; set; }

        [Dependency]
        public BimDataSource BimData { get; set; }
    }
}
