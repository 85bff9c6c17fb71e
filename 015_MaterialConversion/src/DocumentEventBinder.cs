/*
 * Turns one host document callback into eight typed .NET events. CreateTarget wraps OnDocEvent in
 * a DocumentEventCallback. BindTarget registers that callback with the plugin API and
 * ReleaseTargetResources unregisters it, both through the dispatcher's ITaskRunner. OnDocEvent
 * builds a payload and picks the event from the entity kind. Invoke then raises that event and
 * sends any subscriber exception to ExceptionReporter.
 */
using System;

namespace MaterialConversion
{
    public sealed class DocumentEventBinder : ManagedHandleBase<DocumentEventCallback>, IDocumentEvents
    {
        private readonly IPluginApi _applicationService;
        private readonly CommandRouter _dispatcher;
        private readonly Logger _logger;

        public event EventHandler<DocumentEventArgs> ViewportChanged;
        public event EventHandler<DocumentEventArgs> LayerChanged;
        public event EventHandler<DocumentEventArgs> ObjectAdded;
        public event EventHandler<DocumentEventArgs> ObjectRemoved;
        public event EventHandler<DocumentEventArgs> ObjectModified;
        public event EventHandler<DocumentEventArgs> SelectionChanged;
        public event EventHandler<DocumentEventArgs> ToolChanged;
        public event EventHandler<DocumentEventArgs> ModeChanged;

        public DocumentEventBinder(IPluginApi applicationService, CommandRouter dispatcher, Logger logger)
        {
            _applicationService = applicationService;
            _dispatcher = dispatcher;
            _logger = logger;
            // Kept last in the constructor, so the fields read by the overrides are set first.
            AllocateHandle();
        }

        #region DocumentEvents Top-Level-Methods handling invocation
        private void OnDocEvent(EntityKind eventType, bool hasDocument, string docFilePath, bool escDocNrIsZero)
        {
            // When hasDocument is false, docFilePath and escDocNrIsZero are ignored. For example,
            // a call with (Layer, false, "a.dwg", true) raises LayerChanged carrying
            // EventPayload.Empty.
            var args = !hasDocument
                ? EventPayload.Empty
                : new EventPayload(true, docFilePath, escDocNrIsZero);

            // Each listed kind maps to exactly one event and is passed on unchanged as that
            // event's kind; for example, Group raises ObjectAdded with kind Group.
            switch (eventType)
            {
                case EntityKind.Unset:
                    Invoke(ViewportChanged, args, EntityKind.Unset);
                    break;
                case EntityKind.Layer:
                    Invoke(LayerChanged, args, EntityKind.Layer);
                    break;
                case EntityKind.Group:
                    Invoke(ObjectAdded, args, EntityKind.Group);
                    break;
                case EntityKind.Symbol:
                    Invoke(ObjectRemoved, args, EntityKind.Symbol);
                    break;
                case EntityKind.Dimension:
                    Invoke(ObjectModified, args, EntityKind.Dimension);
                    break;
                case EntityKind.Text:
                    Invoke(SelectionChanged, args, EntityKind.Text);
                    break;
                case EntityKind.Hatch:
                    Invoke(ToolChanged, args, EntityKind.Hatch);
                    break;
                case EntityKind.Image:
                    Invoke(ModeChanged, args, EntityKind.Image);
                    break;
                default:
                    // Kinds not listed above raise no event and are dropped without logging.
                    return;
            }
        }

        private void Invoke(EventHandler<DocumentEventArgs> handler, EventPayload payload, EntityKind eventType)
        {
            try
            {
                // The DocumentEventArgs is only built when someone has subscribed. A throwing
                // subscriber stops the later ones in the list, and its exception is logged rather
                // than returned to the host.
                handler?.Invoke(this, new DocumentEventArgs(payload, eventType));
            }
            catch (Exception e)
            {
                ExceptionReporter.HandleApiException(_logger, e);
            }
        }
        #endregion

        protected override DocumentEventCallback CreateTarget()
        {
            return new DocumentEventCallback(OnDocEvent);
        }
        
        protected override void BindTarget(DocumentEventCallback container)
        {
            ((ITaskRunner)_dispatcher).ExecuteOnMainThreadBlocked(() => _applicationService.RegisterOnDocumentEvent(container));
        }

        protected override void ReleaseTargetResources()
        {
            ((ITaskRunner)_dispatcher).ExecuteOnMainThreadBlocked(_applicationService.UnregisterOnDocumentEvent);
        }
    }
}
