/*
 * Tracks which CAD document the renderer treats as its active source by following the viewport
 * context provider and reacting to document open, close and access events. Source takes the
 * context's document whenever the provider raises a property change. It is set when an opened
 * document equals the context's document and cleared when that document closes. IsSourceAccessible
 * is derived from Source, so a change of Source or of its document's access raises a notification
 * for it.
 */
using Eltador.Cad.Documents;
using Eltador.Renderer;
using JetBrains.Annotations;
using ViewportContext = Eltador.Cad.RenderingSync.ViewportContext;
using ViewportContextProvider = Eltador.Proxy.Plugin.ViewportContextProvider;

namespace Eltador.Proxy.Plugin
{
    public class ProxyRendererActiveDocumentObserver : ObservableObject, IRendererActiveDocumentObserver
    {
        private readonly ViewportContextProvider _viewportContextProvider;

        private ICadDocument _source;
        public ICadDocument Source
        {
            get => _source;
            private set
            {
                // Only a real change of Source re-announces IsSourceAccessible, because that value
                // depends on Source.
                if (SetProperty(ref _source, value))
                {
                    RaisePropertyChanged(nameof(IsSourceAccessible));
                }
            }
        }

        /// <summary>
        /// Null when there is no source, otherwise the document's current accessibility.
        /// </summary>
        public bool? IsSourceAccessible => Source?.IsAccessible;

        public ProxyRendererActiveDocumentObserver(ViewportContextProvider viewportContextProvider, ICadDocuments documents)
        {
            _viewportContextProvider = viewportContextProvider;

            documents.DocumentOpened += OnDocumentOpened;
            documents.DocumentClosed += OnDocumentClosed;
            documents.DocumentAccessChanged += OnDocumentAccessChanged;
            _viewportContextProvider.PropertyChanged += ViewportContextProviderOnPropertyChanged;
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            if (e.Document == _viewportContextProvider.Context?.Document)
            {
                Source = e.Document;
            }
        }

        private void OnDocumentAccessChanged(object sender, DocumentAccessChangedEventArgs e)
        {
            foreach (var doc in e.Documents)
            {
                // This is a reference comparison; if the list names the source twice, the
                // notification is raised twice.
                if (_source == doc)
                {
                    RaisePropertyChanged(nameof(IsSourceAccessible));
                }
            }
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            if (_source == e.Document)
            {
                Source = null;
            }
        }

        private void ViewportContextProviderOnPropertyChanged([CanBeNull] object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ViewportContext viewportContext = _viewportContextProvider.Context;
            Source = viewportContext?.Document;
        }
    }
}
