/*
 * Holds the services the host start-up needs. The Unity container sets each property through
 * property injection when it resolves or builds up this object, and the class never assigns them
 * itself.
 */
using Unity;

namespace MaterialConversion
{
    public class ServiceContainer : IHostStarter
    {
        /// <summary>
        /// Each property stays null until Unity injects it, so read these only after the container
        /// has built this instance.
        /// </summary>
        [Dependency]
        public IConfiguration Configuration { get; set; }


        [Dependency]
        public IEnvironment Environment { get; set; }


        [Dependency]
        public IAssetCatalog2 Assets { get; set; }


        [Dependency]
        public ExternalWorkflowBase Sound { get; set; }


        [Dependency]
        public EventSourceBaseTwo UploadManagement { get; set; }


        [Dependency]
        public EventSourceBase Settings { get; set; }


        [Dependency]
        public FeedbackDialog FeedbackDialog { get; set; }


        [Dependency]
        public ModalDialog AboutDialog { get; set; }


        [Dependency]
        public IRenderService RenderingSync { get; set; }


        [Dependency]
        public IDocumentRegistry Documents { get; set; }


        [Dependency]
        public IEmbeddedDataStore EmbeddedData { get; set; }


        [Dependency]
        public IViewCatalog Views { get; set; }
    }
}
