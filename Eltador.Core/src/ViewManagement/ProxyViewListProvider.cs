/*
 * Keeps one flat list of the views of every opened document, kept current from CAD document and
 * view events, and raises a property-changed notification for AllViews after each change so bound
 * lists re-read it. Start-up loads each given document's views in turn and notifies once at the
 * end. Adding or removing a view changes the list by one item, while closing a document drops
 * every view that belongs to it. Renames and access changes leave the list as it is but still
 * notify, so consumers refresh what they display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Renderer;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// Flat list of views from all opened documents; AllViews hands out a copy so callers never see
    /// the list change under them.
    /// </summary>
    public partial class ProxyViewListProvider : ObservableObject, IViewListProvider
    {
        private readonly ICadViews _cadViews;
        private readonly ICadConfiguration _configuration;
        private readonly List<ICadView> _allViews;

        #region Public Properties

        /// <summary>
        /// Each read builds a new array, so later list changes never reach a caller's copy, but
        /// every access allocates.
        /// </summary>
        public IReadOnlyCollection<ICadView> AllViews => _allViews.ToArray();

        public string HostAppSpecificNameForView => _configuration.NameForViews;

        #endregion

        #region Private Methods

        /// <summary>
        /// Documents are awaited one after another, and only one notification is raised after all
        /// their views are in the list.
        /// </summary>
        private async Task InitializeDocumentsAsync(ICadDocument[] documents)
        {
            foreach (var document in documents)
            {
                await AddAllViewsFromDocumentAsync(document);
            }

            RaisePropertyChanged(nameof(AllViews));
        }

        /// <summary>
        /// Views are unchanged here; the notification makes bound lists re-read names and
        /// accessibility.
        /// </summary>
        private void OnDocumentAccessChanged(object sender, DocumentAccessChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(AllViews));
        }

        private void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // Raises the notification only after the views are loaded, so listeners never see a
            // half-filled list.
            async Task AddViewsAndRaisePropertyChanged()
            {
                await AddAllViewsFromDocumentAsync(e.Document);
                RaisePropertyChanged(nameof(AllViews));
            }

            e.AddAwaitedTask(AddViewsAndRaisePropertyChanged());
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            RemoveAllViewsFromDocument(e.Document);

            RaisePropertyChanged(nameof(AllViews));
        }

        private void OnDocumentRenamed(object sender, DocumentRenamedEventArgs e)
        {
            RaisePropertyChanged(nameof(AllViews));
        }

        private async Task AddAllViewsFromDocumentAsync(ICadDocument document)
        {
            var views = await _cadViews.GetAllViewsAsync(document);

            // Views are appended with no check for ones already present.
            _allViews.AddRange(views);
        }

        private void RemoveAllViewsFromDocument(ICadDocument document)
        {
            // One pass removes every view whose Document equals the closed document, however many
            // views it had.
            _allViews.RemoveAll(v => v.Document == document);
        }

        private void OnCadViewAdded(object sender, ViewAddedEventArgs e)
        {
            _allViews.Add(e.View);

            RaisePropertyChanged(nameof(AllViews));
        }

        private void OnCadViewRemoved(object sender, ViewRemovedEventArgs e)
        {
            // List.Remove drops only the first matching entry and does nothing if the view is not
            // in the list.
            _allViews.Remove(e.View);

            RaisePropertyChanged(nameof(AllViews));
        }

        #endregion
    }
}
