/*
 * Tracks the exported view and its document by following the viewport context provider. On any
 * property change of the provider, the view is reset from the current context, and setting the
 * view also sets the document from that view. Both properties are observable, and a null context
 * or a null view clears both.
 */
using System.ComponentModel;
using Eltador.ViewManagement;
using JetBrains.Annotations;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Cad.RenderingSync;

namespace Eltador.Proxy.Plugin
{
    public class ProxyExportedViewProvider : ObservableObject, IExportedViewProvider
    {
        private readonly ViewportContextProvider _viewportContextProvider;

        private ICadView _exportedView;
        private ICadDocument _exportedDocument;

        public ProxyExportedViewProvider(ViewportContextProvider viewportContextProvider)
        {
            _viewportContextProvider = viewportContextProvider;

            _viewportContextProvider.PropertyChanged += ViewportContextProviderOnPropertyChanged;
        }

        private void ViewportContextProviderOnPropertyChanged([CanBeNull] object sender, PropertyChangedEventArgs e)
        {
            var view = _viewportContextProvider.Context?.View;
            ExportedView = view;
        }


        public ICadView ExportedView
        {
            get => _exportedView;
            set
            {
                SetProperty(ref _exportedView, value);

                // Runs even when the view is unchanged, so the document stays in step with the
                // view's current document.
                ExportedDocument = value?.Document;
            }
        }

        public ICadDocument ExportedDocument
        {
            get => _exportedDocument;
            set => SetProperty(ref _exportedDocument, value);
        }
    }
}
