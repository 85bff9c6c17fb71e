/*
 * Passes the host's single document callback on as eight .NET events, one per DocumentEvent value,
 * and lists the open documents. The list is a fresh snapshot queried from the host at the moment
 * each event is raised. Registration calls the host directly, not through a dispatcher.
 */
using System;
using System.Collections.Generic;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.LowLevel;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Registers the document callback with the host and raises each host document event as the
    /// matching event, carrying the documents open after it.
    /// </summary>
    public class WrappedDocumentApi : UnmanagedCallbackHandler<OnDocumentEvent>, IWrappedDocumentApi
    {
        private readonly IHostApi _hostApi;
        private readonly ILogger _logger;

        public event EventHandler<DocumentEventArgs> DocumentOpening;
        public event EventHandler<DocumentEventArgs> DocumentOpened;
        public event EventHandler<DocumentEventArgs> DocumentChanging;
        public event EventHandler<DocumentEventArgs> DocumentChanged;
        public event EventHandler<DocumentEventArgs> DocumentClosing;
        public event EventHandler<DocumentEventArgs> DocumentClosed;
        public event EventHandler<DocumentEventArgs> DocumentSaving;
        public event EventHandler<DocumentEventArgs> DocumentSaved;

        public WrappedDocumentApi(IHostApi hostApi, ILogger logger)
        {
            _hostApi = hostApi;
            _logger = logger;

            InitializeUnmanagedCallbacks();
        }

        /// <summary>
        /// The container is simply a delegate to the instance method, and that delegate is what
        /// gets registered with the host.
        /// </summary>
        protected override OnDocumentEvent CreateCallbackContainer() => OnDocumentEvent;

        protected override void RegisterCallbacks(OnDocumentEvent callbacks) => _hostApi.RegisterOnDocumentEvent(callbacks);

        protected override void UnregisterCallbacks() => _hostApi.UnregisterOnDocumentEvent();

        public Document[] GetAllDocuments()
        {
            var documents = new List<Document>();
            // The host calls back once per document, and each one is copied into a model Document.
            // The array keeps the order of those callbacks.
            _hostApi.GetAllDocuments(document => documents.Add(new Document(document.Id, document.IsActive, document.Filepath)));
            return documents.ToArray();
        }

        private void OnDocumentEvent(DocumentEvent documentEvent)
        {
            try
            {
                // A DocumentEvent value with no arm maps to null. The null-conditional call then
                // skips both raising and the document query.
                var handler = documentEvent switch
                {
                    DocumentEvent.Opening => DocumentOpening,
                    DocumentEvent.Opened => DocumentOpened,
                    DocumentEvent.Changing => DocumentChanging,
                    DocumentEvent.Changed => DocumentChanged,
                    DocumentEvent.Closing => DocumentClosing,
                    DocumentEvent.Closed => DocumentClosed,
                    DocumentEvent.Saving => DocumentSaving,
                    DocumentEvent.Saved => DocumentSaved,
                    _ => null
                };

                // The document list is queried only when the chosen event has subscribers. A
                // failure in the query or in a subscriber is logged rather than passed to the
                // host, and one throwing subscriber stops those after it.
                handler?.Invoke(this, new DocumentEventArgs(documentEvent, GetAllDocuments()));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }
    }
}
