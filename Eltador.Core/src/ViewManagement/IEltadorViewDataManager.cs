/*
 * Contract for storing per-view data on CAD views: a favorite flag, a linked settings preset and
 * an optional sun position, saved or removed by document and view name. Changes raise
 * EltadorViewsDataChanged and property notifications.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Eltador.ViewManagement
{
    public interface IEltadorViewDataManager : INotifyPropertyChanged
    {
        bool IsEditingOperationInProgress { get; }

        event EventHandler<EventArgs> EltadorViewsDataChanged;

        /// <summary>
        /// The returned handle is disposable, so an editing operation can be scoped with using;
        /// IsEditingOperationInProgress reports whether one is open.
        /// </summary>
        IDisposable BeginEditingOperation();

        Task SaveViewDataAsync(ICadDocument document, string viewName, PresetSettingsSource settings, bool isFavorite, ViewSunPosition sunPosition);

        Task RemoveViewDataAsync(ICadDocument document, string viewName);

        bool IsFavoriteView(ICadView view);

        bool IsLinkedToSettings(ICadView view);

        bool HasExplicitSunPosition(ICadView view);

        bool TryGetLinkedSettings(ICadView view, out SettingsData settings);

        bool TryGetLinkedSettingsName(ICadView view, out string settingsName);

        bool TryGetLinkedSettingsPresetSource(ICadView view, out PresetSettingsSource linkedPresetSettingsSource);

        bool TryGetSunPosition(ICadView view, out ViewSunPosition sunPosition);
    }
}
