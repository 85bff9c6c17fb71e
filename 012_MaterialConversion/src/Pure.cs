/*
 * Watches a manifest file in a named subfolder of the roaming application-data folder and passes
 * its path to FolderChanged subscribers. It also tracks element changes in Revit documents and
 * trims them to what matters for one 3D view. Start raises the event once right away, and Debounce
 * collapses bursts of changes into a single event. ElementChangeSet keeps added, modified and
 * deleted ids netted against each other, so one id sits in at most one set. MergeFrom folds
 * batches together, and ViewFilter.FilterView then drops ids the view should not export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    public partial class FolderWatcher
    {
        private readonly IFileSystem fileSystem;
        private readonly ILogger logger;
        /// <summary>
        /// Stays null until Start is called.
        /// </summary>
        private IFileWatcher watcher;
        /// <summary>
        /// Counts Debounce calls still waiting. It is changed only through Interlocked, because
        /// calls can overlap on different threads.
        /// </summary>
        private int pendingChanges;

        public FolderWatcher(IFileSystem fileSystem, ILogger logger)
        {
            this.fileSystem = fileSystem;
            this.logger = logger;
        }

        public event EventHandler<string> FolderChanged;

        public void Start(string folderName)
        {
            string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Eltador3D", folderName);
            // Only last-write changes to the manifest file are watched, not other files in the
            // folder.
            watcher = fileSystem.CreateWatcher(text, "manifest.olm", FileWatchFilter.LastWrite);
            watcher.Changed += OnFileChanged;
            watcher.Start();
            // Subscribers get the manifest path once at start, even if the file is never written
            // afterwards.
            RaiseFolderChanged(Path.Combine(text, "manifest.olm"));
        }

        public void Stop()
        {
            if (watcher != null)
            {
                watcher.Changed -= OnFileChanged;
                watcher.Stop();
                watcher.Dispose();
            }
        }

        private void RaiseFolderChanged(string path)
        {
            try
            {
                // Handler exceptions are reported here and not rethrown, so they do not escape
                // into the watcher's callback or the awaiting task.
                FolderChanged?.Invoke(this, path);
            }
            catch (Exception arg)
            {
                ErrorReporter.Report(logger, arg);
            }
        }

        /// <summary>
        /// Only the last call in a burst raises the event. For example, with changes at 0, 100 and
        /// 200 ms, the count goes 1, 2, 3; it falls to 2 at 250 ms and to 1 at 350 ms, and reaches
        /// 0 at 450 ms, when the third call's path is raised.
        /// </summary>
        private async Task Debounce(FileSystemEventArgs args)
        {
            Interlocked.Increment(ref pendingChanges);
            await Task.Delay(TimeSpan.FromMilliseconds(250.0));
            if (Interlocked.Decrement(ref pendingChanges) == 0)
            {
                RaiseFolderChanged(args.FullPath);
            }
        }
    }

    public class CameraNames
    {
        /// <summary>
        /// A fixed family name string, compared as it stands.
        /// </summary>
        public const string CameraFamily = "EltadorCamera";
    }

    public class ElementChangeSet
    {
        private bool needsFullExport;
        private bool needsLinkedProjectCheck;
        private readonly HashSet<ElementId> addedElementIds;
        private readonly HashSet<ElementId> modifiedElementIds;
        private readonly HashSet<ElementId> deletedElementIds;

        public bool NeedsFullExport
        {
            get
            {
                return needsFullExport;
            }
            set
            {
                needsFullExport = value;
            }
        }
        public bool NeedsLinkedProjectCheck
        {
            get
            {
                return needsLinkedProjectCheck;
            }
            set
            {
                needsLinkedProjectCheck = value;
            }
        }
        public HashSet<ElementId> AddedElementIds
        {
            get
            {
                return addedElementIds;
            }
        }
        public HashSet<ElementId> ModifiedElementIds
        {
            get
            {
                return modifiedElementIds;
            }
        }
        public HashSet<ElementId> DeletedElementIds
        {
            get
            {
                return deletedElementIds;
            }
        }

        public ElementChangeSet()
        {
            this.addedElementIds = new HashSet<ElementId>();
            this.modifiedElementIds = new HashSet<ElementId>();
            this.deletedElementIds = new HashSet<ElementId>();
        }
        /// <summary>
        /// Uses the given sets as they are, without copying, so the caller's sets and this object
        /// change together.
        /// </summary>
        public ElementChangeSet(HashSet<ElementId> added, HashSet<ElementId> modified, HashSet<ElementId> deleted)
        {
            this.addedElementIds = added;
            this.modifiedElementIds = modified;
            this.deletedElementIds = deleted;
        }
        /// <summary>
        /// Only the three id sets are checked; an instance with NeedsFullExport set but no ids
        /// still counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (!AddedElementIds.Any<ElementId>() && !ModifiedElementIds.Any<ElementId>())
                {
                    return !DeletedElementIds.Any<ElementId>();
                }
                return false;
            }
        }
        public void RecordAdded(IEnumerable<ElementId> ids)
        {
            foreach (ElementId id in ids)
            {
                // An id deleted and then added again counts as modified, not as a new addition.
                if (DeletedElementIds.Remove(id))
                {
                    ModifiedElementIds.Add(id);
                    continue;
                }
                AddedElementIds.Add(id);
            }
        }

        public void RecordModified(IEnumerable<ElementId> ids)
        {
            foreach (ElementId id in ids)
            {
                // An id that is still pending as added stays only in the added set.
                if (!AddedElementIds.Contains(id))
                {
                    ModifiedElementIds.Add(id);
                }
            }
        }
        public void RecordDeleted(IEnumerable<ElementId> ids)
        {
            foreach (ElementId id in ids)
            {
                // A modified id moves to deleted. An id added in this batch just leaves the added
                // set, so the net change is nothing. Any other id is recorded as deleted.
                if (ModifiedElementIds.Remove(id) || 
                    !AddedElementIds.Remove(id))
                {
                    DeletedElementIds.Add(id);
                }
            }
        }
        public void MergeFrom(ElementChangeSet other)
        {
            // A full export already covers everything, so no later detail matters.
            if (NeedsFullExport)
            {
                return;
            }
            if (other.NeedsFullExport)
            {
                NeedsFullExport = true;
                // Individual ids are dropped once a full export is pending.
                AddedElementIds.Clear();
                ModifiedElementIds.Clear();
                DeletedElementIds.Clear();
                return;
            }
            if (other.NeedsLinkedProjectCheck)
            {
                // This flag is only ever set by a merge, never cleared.
                NeedsLinkedProjectCheck = true;
            }
            // When this set holds no ids, the other batch's sets are copied in directly.
            if (!AddedElementIds.Any<ElementId>() && !ModifiedElementIds.Any<ElementId>() && !DeletedElementIds.Any<ElementId>())
            {
                AddedElementIds.UnionWith(other.AddedElementIds);
                ModifiedElementIds.UnionWith(other.ModifiedElementIds);
                DeletedElementIds.UnionWith(other.DeletedElementIds);
                return;
            }
            // Added, modified and deleted are replayed in this order so the same netting rules
            // apply as for single records.
            RecordAdded(other.AddedElementIds);
            RecordModified(other.ModifiedElementIds);
            RecordDeleted(other.DeletedElementIds);
        }
    }

    public class ViewFilter
    {
        public void FilterView(ElementChangeSet changes, View3D view)
        {
            Document document = view.Document;
            ElementId viewId = view.Id;

            bool ShouldRemove(ElementId id)
            {
                return IsIgnored(id, viewId, document);
            }

            void RemoveMatching(HashSet<ElementId> ids)
            {
                ids.RemoveWhere(ShouldRemove);
            }

            // Deleted ids are left alone, since their elements can no longer be checked against
            // the view.
            RemoveMatching(changes.AddedElementIds);
            RemoveMatching(changes.ModifiedElementIds);
        }

        private bool IsIgnored(ElementId elementId, ElementId viewId, Document document)
        {
            Element element = document.GetElement(elementId);
            if (element == null)
            {
                // Ids the document does not resolve to an element are dropped.
                return true;
            }
            // Elements drawn in a single view are kept only when that view is the one being
            // filtered.
            if (element.ViewSpecific && element.OwnerViewId != viewId)
            {
                return true;
            }
            if (element.Category == null)
            {
                // Elements with no category are kept in family documents and dropped in project
                // documents.
                if (document.IsFamilyDocument)
                {
                    return false;
                }
                return true;
            }
            switch (element.Category.CategoryType)
            {
                case CategoryType.AnalyticalModel:
                case CategoryType.Annotation:
                case CategoryType.Internal:
                    return true;
                case CategoryType.Model:
                    ElementId categoryId = element.Category.Id;
                    // These model categories are compared by built-in category and hold nothing to
                    // export as geometry.
                    if (categoryId.Equals(new ElementId(BuiltInCategory.OST_RvtLinks)) || categoryId.Equals(new ElementId(BuiltInCategory.OST_Cameras)) || categoryId.Equals(new ElementId(BuiltInCategory.OST_DetailComponents)) || categoryId.Equals(new ElementId(BuiltInCategory.OST_SunPath)))
                    {
                        return true;
                    }
                    return false;
                // Category types not listed above are kept.
                default:
                    return false;
            }
        }
    }
}
