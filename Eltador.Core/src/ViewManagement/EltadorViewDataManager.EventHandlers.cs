using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.Cad.Views;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// Handlers of the events the manager subscribes to in its constructor.
    /// </summary>
    public partial class EltadorViewDataManager
    {
        /// <summary>
        /// A newly active document gets a validation pass over its stored view data.
        /// </summary>
        private void RendererDocumentObserver_OnActiveDocumentChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateViewsDataAsync().ContinueWith(RaiseEltadorViewsDataChanged, TaskScheduler.Default);
        }

        /// <summary>
        /// Renamed or removed presets change which preset links stay valid, so the stored view data is
        /// validated again.
        /// </summary>
        private void VisualSettingsManager_OnAllPresetsChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateViewsDataAsync().ContinueWith(RaiseEltadorViewsDataChanged, TaskScheduler.Default);
        }

        /// <summary>
        /// The data saved for a removed view is removed with it. Like renames, removals during an
        /// editing operation or in a closed or inaccessible document leave the stored data alone.
        /// </summary>
        private void CadViews_OnViewRemoved(object sender, ViewRemovedEventArgs e)
        {
            var document = e.View.Document;
            if (IsEditingOperationInProgress
                || document is null
                || document.IsClosed
                || !document.IsAccessible)
            {
                return;
            }

            e.AddAwaitedTask(RemoveViewDataAsync(document, e.View.Name));
        }
    }
}
