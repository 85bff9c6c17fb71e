/*
 * Keeps a list of scenes, one per named view of the active Rhino document, and stores which scenes
 * are favorites in the document's string table. When a document finishes opening, the list is
 * rebuilt from its named views and the stored favorites. A one-second dispatcher timer reconciles
 * the list with the active document's named views. Before a document is saved, the current
 * favorite names are joined and written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using Rhino;
using Rhino.DocObjects;

namespace ClippingPlanes
{
    public class NamedViewSceneProvider : IProjectContext, ISceneHost, INotifyPropertyChanged
    {
        private readonly CameraParamsExtractor m_rhinoDocumentAbstractor;
        private readonly Dispatcher m_dispatcher;
        /// <summary>
        /// Exposed through AllScenes. SynchronizeDocumentFavorites rebuilds it in full, and each
        /// timer tick reorders and updates it.
        /// </summary>
        private readonly List<SceneItem> m_allScenes = new List<SceneItem>();

        public NamedViewSceneProvider(CameraParamsExtractor docAbstractor, Dispatcher dispatcher)
        {
            m_rhinoDocumentAbstractor = docAbstractor;
            m_dispatcher = dispatcher;

            var activeDoc = RhinoDoc.ActiveDoc;
            if (activeDoc != null)
            {
                SynchronizeDocumentFavorites(activeDoc); // Handle case where Rhino is opened with a project file, first document open instance is thus when plugin is loaded.
            }

            RhinoDoc.EndOpenDocument += OnEndOpenDocument;
            RhinoDoc.BeginSaveDocument += OnBeginDocumentSave;

            InitializeSynchronizationTimer();
        }

        private void InitializeSynchronizationTimer()
        {
            // This constructor overload starts the timer straight away. Ticks run on the given
            // dispatcher at Background priority.
            new DispatcherTimer(TimeSpan.FromSeconds(1d), DispatcherPriority.Background, OnSynchronizationTimerTicked, m_dispatcher);
        }

        public IEnumerable<SceneContext> AllScenes => 
            m_allScenes;

        public string HostAppSpecificNameForScene => 
            Strings.ReadString(2993);

        public void Reset()
        {
        }

        /// <summary>
        /// Collects the names of scenes whose IsFavorite is set, in list order, and joins them with
        /// the separator string. Reading them back in SynchronizeDocumentFavorites depends on using
        /// the same separator and the same section and key.
        /// </summary>
        private void UpdateFavorites()
        {
            var activeDoc = RhinoDoc.ActiveDoc;
            var favorites = new List<string>();
            foreach (var scene in m_allScenes)
            {
                if (scene.IsFavorite)
                {
                    favorites.Add(scene.Name);
                }
            }

            var favoritesString = string.Join(Strings.ReadString(3014), favorites);
            activeDoc.Strings.SetString(Strings.ReadString(3017), Strings.ReadString(3032), favoritesString);
        }

        private void SynchronizeDocumentFavorites(RhinoDoc doc)
        {
            // A missing entry becomes an empty string, so Split still returns a set and no view is
            // marked favorite.
            var records = doc.Strings.GetValue(Strings.ReadString(3017), Strings.ReadString(3032)) ?? "";
            var favorites = new HashSet<string>(records.Split(new[] { Strings.ReadString(3014) }, StringSplitOptions.None));

            // Earlier scenes, including those of a previous document, are dropped rather than
            // merged.
            m_allScenes.Clear();
            foreach (var view in doc.NamedViews)
            {
                var isFavorite = favorites.Contains(view.Name);
                m_allScenes.Add(new SceneItem(view.Name, doc.Name, isFavorite, 
                    GetCameraParams(doc, view), 
                    GetSceneOptions(view)));
            }

            base.HandleSceneCollectionModified(Strings.ReadString(3063));
        }

        private void SynchronizeViewsFavoriteAndIndex(RhinoDoc doc)
        {
            // Matching is by view name only, so a renamed view counts as one removal plus one
            // addition.
            var allViews = new HashSet<string>(doc.NamedViews.Select(v => v.Name));
            var numViewsRemoved = m_allScenes.RemoveAll(v => !allViews.Contains(v.Name));

            // Built after the removal, so it holds only scenes whose views still exist.
            // ToDictionary needs the remaining cached names to be unique.
            var lookupOfCachedViews = m_allScenes.ToDictionary(v => v.Name);

            m_allScenes.Clear();

            foreach (var view in doc.NamedViews)
            {
                SceneItem namedView;
                if (lookupOfCachedViews.TryGetValue(view.Name, out namedView))
                {
                    // Existing items keep their favorite flag and are refreshed in place. New
                    // views start as non-favorites. The rebuilt list follows the document's
                    // named-view order.
                    namedView.InplaceUpdate(view.Name, doc.Name, UpdateMode.None, namedView.IsFavorite, 
                        GetCameraParams(doc, view), 
                        GetSceneOptions(view));
                    m_allScenes.Add(namedView);
                }
                else
                {
                    namedView = new SceneItem(view.Name, doc.Name, false, 
                        GetCameraParams(doc, view), 
                        GetSceneOptions(view));
                    m_allScenes.Add(namedView);
                }
            }

            // For example, 5 cached scenes with 2 views deleted and 1 added gives 2 removed, 3 in
            // the lookup and 4 in the list, so 4 - 3 = 1 added. The total of 3 raises the
            // notification. A reorder alone raises none.
            var numViewsAdded = m_allScenes.Count - lookupOfCachedViews.Count;

            var totalNumViewsModified = numViewsRemoved + numViewsAdded;
            if (totalNumViewsModified > 0)
            {
                base.HandleSceneCollectionModified(Strings.ReadString(3063));
            }
        }

        public Viewports.CameraParams GetCameraParams(RhinoDoc doc, ViewInfo view) =>
            m_rhinoDocumentAbstractor.BuildCameraParams(doc, view.Viewport);

        /// <summary>
        /// Always null, so no scene gets sun data.
        /// </summary>
        public SunData GetSceneOptions(ViewInfo view) => 
            null;

        #region Event Handling

        private void OnEndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            SynchronizeDocumentFavorites(e.Document);
        }

        private void OnBeginDocumentSave(object sender, DocumentSaveEventArgs e)
        {
            // Runs before the save so that the favorites string is stored with the file.
            UpdateFavorites();
        }

        private void OnSynchronizationTimerTicked(object sender, EventArgs e)
        {
            var doc = RhinoDoc.ActiveDoc;
            if (doc != null)
            {
                SynchronizeViewsFavoriteAndIndex(doc);
            }
        }
        #endregion
    }
}
