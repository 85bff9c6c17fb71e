/*
 * Backs a batch rendering dialog that lists scenes grouped by document and lets the user select
 * them. The constructor flattens the aggregator's per-document views. It wraps each one in a
 * RenderSceneViewModel and regroups the wrappers by document name into selectable items. The
 * select-all and select-favorites commands set IsSelected on every item and then reassign the list
 * so bindings refresh. GetSelectedScenes reads those flags back as CAD views. Stopping the
 * instance raises CloseRequested, and changes to the capture state's availability re-notify
 * RenderingEnabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Eltador.Gui.Grouping;
using Eltador.Cad.Views;
using Eltador.Gui.ViewManagement;
using Eltador.RendererApi;
using Eltador.Localization;
using IScreenshotCaptureState = Eltador.Renderer.ScreenshotCaptureState;

namespace Eltador.Gui.Screenshot
{
    public class BatchRenderingDialogViewModel : BaseViewModel
    {
        private readonly IEltadorInstance _instance;
        private readonly IScreenshotCaptureState _batchRenderingCaptureState;
        private EventHandler _closeRequested;
        private IList<GroupViewGroupItem> _scenesByDocument;
        private GroupViewItem _selectedItem;

        public BatchRenderingDialogViewModel(ViewItemViewModelAggregator sceneViewModelAggregator,
            IEltadorInstance instance, IScreenshotCaptureState batchRenderingCaptureState)
        {
            _batchRenderingCaptureState = batchRenderingCaptureState;
            _instance = instance;
            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped);
            // PropertyChangedEventManager is WPF's weak-event manager, so the capture state holds
            // no strong reference to this view model; only IsAvailable changes are delivered.
            PropertyChangedEventManager.AddHandler(_batchRenderingCaptureState, ScreenshotCaptureState_OnPropertyChanged,
                nameof(IScreenshotCaptureState.IsAvailable));

            TextForEmptyList = Localization.Commands.BatchRendering_NoViewData;
            SelectAllButtonText = Localization.Commands.BatchRendering_SelectAllButton;
            // A null ViewsByDocument becomes an empty list, which leaves HasRenderScenesData false
            // and the select-all command disabled.
            var flattenedAggregate = (sceneViewModelAggregator.ViewsByDocument ?? []).SelectMany(group => group.Items).ToArray();
            _scenesByDocument = BuildScenesByDocument(flattenedAggregate);

            // Computed once here, so the favorites command's enabled state does not follow later
            // favorite changes.
            var hasFavorites = flattenedAggregate.Any(x => x.IsFavorite);
            SelectAllCommand = new RelayCommand(_ => SelectAllScenes(),_ => _scenesByDocument.Any());
            SelectFavoritesCommand = new RelayCommand(_ => SelectFavoritesScenes(),_ => hasFavorites);
            RenderSelectionCommand = new RelayCommand(_ => { }, _ => SelectedItem != null);
        }

        public event EventHandler CloseRequested
        {
            add => _closeRequested += value;
            remove => _closeRequested -= value;
        }

        public ICommand SelectAllCommand { get; }
        public ICommand SelectFavoritesCommand { get; }
        public ICommand RenderSelectionCommand { get; }

        private void EltadorInstance_OnStopped(object sender, EventArgs args)
        {
            _closeRequested?.Invoke(this, EventArgs.Empty);
        }

        private void ScreenshotCaptureState_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // RenderingEnabled is derived from IsAvailable, so its change is forwarded under the
            // derived property's name.
            if (e.PropertyName == nameof(IScreenshotCaptureState.IsAvailable))
            {
                OnPropertyChanged(nameof(RenderingEnabled));
            }
        }

        /// <summary>
        /// GroupBy keeps keys and items in first-appearance order, so views A1, B1, A2 from
        /// documents A and B become A: [A1, A2] and B: [B1].
        /// </summary>
        private List<GroupViewGroupItem> BuildScenesByDocument(IReadOnlyCollection<ViewItemViewModel> flattenedAggregate)
        {
            return flattenedAggregate
                .Select(sceneViewModel => new RenderSceneViewModel(sceneViewModel.View, sceneViewModel.IsFavorite, sceneViewModel.IsLinked))
                .GroupBy(viewModel => viewModel.Scene.Document.Name, (projectName, items) =>
                {
                    var group = new GroupViewGroupItem(projectName);
                    group.Items = items.Select(vm => new GroupViewSingleItem()
                    {
                        Value = vm
                    }).ToList();
                    return group;
                }).ToList();
        }

        public IList<GroupViewGroupItem> ScenesByDocument
        {
            get => _scenesByDocument;
            set => SetAndRaiseIfChanged(ref _scenesByDocument, value);
        }

        public bool HasRenderScenesData => _scenesByDocument.Any();

        public string TextForEmptyList { get; }

        public GroupViewItem SelectedItem
        {
            get => _selectedItem;
            set => SetAndRaiseIfChanged(ref _selectedItem, value);
        }

        /// <summary>
        /// With no capture state supplied, rendering reports as unavailable.
        /// </summary>
        public bool RenderingEnabled => _batchRenderingCaptureState?.IsAvailable ?? false;

        public string SelectAllButtonText { get; }

        public IList<ICadView> GetSelectedScenes()
        {
            // The type check skips item values that are not render scenes, so only wrapped CAD
            // views are returned.
            return ScenesByDocument
                .SelectMany(group => group.Items)
                .Where(item => item.IsSelected && item.Value is RenderSceneViewModel)
                .Select(item => (RenderSceneViewModel) item.Value)
                .Select(x => x.Scene)
                .ToList();
        }

        private void SelectFavoritesScenes()
        {
            ScenesByDocument
                .SelectMany(groupItem => groupItem.Items)
                .ForEach(item =>
                {
                    // This cast relies on every item value being a RenderSceneViewModel, as
                    // BuildScenesByDocument produces; any other value throws InvalidCastException.
                    var scene = (RenderSceneViewModel) item.Value;
                    // Non-favorites are deselected too, so the selection is replaced rather than
                    // extended.
                    item.IsSelected = scene.IsFavorite;
                });

            UpdateRenderScenesHierachy();
        }

        private void SelectAllScenes()
        {
            ScenesByDocument
                .SelectMany(groupItem => groupItem.Items)
                .ForEach(item => item.IsSelected = true);

            UpdateRenderScenesHierachy();
        }

        private void UpdateRenderScenesHierachy()
        {
            // The list reference itself is unchanged, so it is cleared and reassigned to produce a
            // change notification that makes bound views re-read the new IsSelected values.
            var tmp = ScenesByDocument;
            ScenesByDocument = null;
            ScenesByDocument = tmp;
        }
    }
}
