/*
 * Builds a grouped, searchable view of the scenes in a scene list provider. A rebuild orders
 * scenes by project name, then by name, and groups them by project name. If a query is set, it
 * keeps only scenes whose name contains the query, ignoring case, and wraps each kept scene in a
 * new view model. Rebuilds run once through the CAD dispatcher at construction, again whenever the
 * provider's AllScenes changes, reusing the last query, and on each ApplySearchQuery. Rebuilds and
 * reads share one lock. A rebuild raises PropertyChanged only for FlattenedAggregate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Eltador.Bim;
using Eltador.Gui.Grouping;
using Eltador.Gui.ValueConverter;
using Eltador.Cad.Abstractions;
using Eltador.Gui.SceneManagement.Abstractions.Adapters;
using Eltador.Gui.SceneManagement.Abstractions.Aggregating;
using Eltador.Gui.SceneManagement.Abstractions.TreeView;
using Eltador.Gui.Settings;

namespace Eltador.Gui.SceneManagement
{
    public class SceneViewModelAggregator : ISceneViewModelAggregator, INotifyPropertyChanged
    {
        /// <summary>
        /// Keyed by the friendly name converted from each project name; only projects with at least
        /// one kept scene appear.
        /// </summary>
        private readonly Dictionary<string, GroupViewGroupItem> _scenesByDocument = new Dictionary<string, GroupViewGroupItem>();
        /// <summary>
        /// Filled as a side effect of GenerateViewItem, so it holds exactly the view models created
        /// by the latest rebuild.
        /// </summary>
        private readonly List<SceneViewModel> _scenes = new List<SceneViewModel>();
        private readonly ISceneListProvider _sceneListProvider;
        private readonly SceneViewModelFactory _sceneViewModelFactory;
        private readonly object _lockObject = new object();
        /// <summary>
        /// Remembered so that a rebuild triggered by the provider keeps the user's current filter.
        /// </summary>
        private string _query;

        public event PropertyChangedEventHandler PropertyChanged = (sender, args) => { };

        public SceneViewModelAggregator(ISceneListProvider sceneListProvider, 
            SceneViewModelFactory sceneViewModelFactory,
            ICadDispatcher cadDispatcher)
        {
            _sceneListProvider = sceneListProvider;
            _sceneViewModelFactory = sceneViewModelFactory;
            // A weak-event subscription, so the provider's handler list does not by itself keep
            // this aggregator alive.
            PropertyChangedEventManager.AddHandler(_sceneListProvider, OnAllScenesChanged, "AllScenes");
            cadDispatcher.Run(() =>
            {
                UpdateAggregation();
            });
        }
        public IReadOnlyCollection<GroupViewGroupItem> AggregateHierarchy
        {
            get
            {
                lock (_lockObject)
                {
                    // Builds a fresh list on every read, sorted by the friendly header rather than
                    // by the raw project name used during grouping.
                    return new ReadOnlyCollection<GroupViewGroupItem>(_scenesByDocument.Values.OrderBy(groupItem => groupItem.Header).ToList());
                }
            }
        }

        public IReadOnlyCollection<SceneViewModel> FlattenedAggregate
        {
            get
            {
                lock (_lockObject)
                {
                    // ReadOnlyCollection wraps the live list instead of copying it, so a later
                    // rebuild's Clear and Add show through to earlier callers.
                    return new ReadOnlyCollection<SceneViewModel>(_scenes);
                }
            }
        }

        private void OnAllScenesChanged(object sender, EventArgs e)
        {
            UpdateAggregation(_query);
        }

        public void ApplySearchQuery(string query)
        {
            lock (_lockObject)
            {
                _query = query;
                // The lock is re-entrant on the same thread, so UpdateAggregation taking it again
                // here does not block.
                UpdateAggregation(query);
            }
        }

        private void UpdateAggregation(string query = null)
        {
            lock (_lockObject)
            {
                _scenesByDocument.Clear();
                _scenes.Clear();
                // Example: scenes (B, x), (A, z) and (A, y) become groups A with [y, z] and B with
                // [x].
                foreach (var documentGroup in _sceneListProvider.AllScenes.OrderBy(s => s.ProjectName).ThenBy(s => s.Name).GroupBy(s => s.ProjectName))
                {
                    IList<GroupViewSingleItem> projectGroupItems;
                    if (string.IsNullOrEmpty(query))
                    {
                        projectGroupItems = documentGroup.Select(GenerateViewItem).ToList();
                    }
                    else
                    {
                        // Example: the query "lev" keeps "Level 1" and "LEVEL 2" but drops "Roof".
                        projectGroupItems = documentGroup.Where(scene => scene.Name.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) > -1).Select(GenerateViewItem).ToList();
                    }

                    if (projectGroupItems.Count >= 1)
                    {
                        var documentFriendlyName = DocumentFriendlyNameConverter.Convert(documentGroup.Key);

                        var projectGroup = new GroupViewGroupItem(documentFriendlyName)
                        {
                            Value = documentGroup.Key,
                            Items = projectGroupItems
                        };
                        _scenesByDocument.Add(documentFriendlyName, projectGroup);
                    }
                }
            }
            // Raised after the lock is released; no notification is raised for AggregateHierarchy.
            PropertyChanged(this, new PropertyChangedEventArgs("FlattenedAggregate"));
        }

        /// <summary>
        /// Appends to _scenes, so it must be called only inside UpdateAggregation's lock, after the
        /// list has been cleared.
        /// </summary>
        private GroupViewSingleItem GenerateViewItem(ICadScene scene)
        {
            var sceneViewModel = _sceneViewModelFactory.BuildViewModel(scene);
            _scenes.Add(sceneViewModel);
            return new GroupViewSingleItem {
                Value = sceneViewModel
            };
        }
    }
}
