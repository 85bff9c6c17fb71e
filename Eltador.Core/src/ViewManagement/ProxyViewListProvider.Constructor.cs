/*
 * Sets up the proxy's view list: the constructor stores its dependencies, subscribes to document
 * and view events, then starts loading the views of documents already open.
 */
using System.Collections.Generic;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;

namespace Eltador.ViewManagement
{
    public partial class ProxyViewListProvider
    {
        /// <summary>
        /// Follows the views of every document from now on, and loads those of the documents already
        /// open.
        /// </summary>
        public ProxyViewListProvider(ICadViews cadViews, ICadDocuments cadDocuments, ICadConfiguration configuration)
        {
            _cadViews = cadViews;
            _configuration = configuration;
            // The list exists before any handler is attached, so events arriving during the load
            // find it.
            _allViews = new List<ICadView>();

            cadDocuments.DocumentOpened += OnDocumentOpened;
            cadDocuments.DocumentClosed += OnDocumentClosed;
            cadDocuments.DocumentRenamed += OnDocumentRenamed;
            cadDocuments.DocumentAccessChanged += OnDocumentAccessChanged;
            _cadViews.ViewAdded += OnCadViewAdded;
            _cadViews.ViewRemoved += OnCadViewRemoved;

            // This load is not awaited, so the constructor returns before the open documents'
            // views are in the list.
            _ = InitializeDocumentsAsync(cadDocuments.GetAllDocuments());
        }
    }
}
