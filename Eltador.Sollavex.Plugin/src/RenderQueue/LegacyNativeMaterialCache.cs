/*
 * Caches the document's native materials and those from external documents, each in its own
 * dictionary keyed by material id, and answers lookups by name. The constructor loads both lists,
 * fetching the full native material for every entry, and subscribes to three material API events.
 * On each event, once the document is refreshed, the matching dictionary is reconciled with the
 * new entry list. Removed ids are dropped, kept ids are compared by name and content hash, and new
 * ids are fetched and stored. Changes and renames are then reported through MaterialsChanged, and
 * one lock guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    /// <summary>
    /// Legacy implementation of the <see cref="INativeMaterialCache"/>
    /// </summary>
    public class LegacyNativeMaterialCache : Disposable, INativeMaterialCache
    {
        /// <summary>
        /// Pairs the lightweight entry used for diffing with the full native material returned by
        /// lookups.
        /// </summary>
        private record Material(MaterialEntry Entry, NativeMaterial NativeMaterial);

        #region Events

        /// <inheritdoc />
        public event EventHandler<MaterialsChangedEventArgs> MaterialsChanged;

        #endregion

        #region Fields

        private readonly ISollavexDocument _document;
        private readonly IWrappedMaterialApi _materialApi;
        private readonly Dictionary<int, Material> _materialEntries;
        /// <summary>
        /// Filled from GetAllMaterialEntries(true) and searched only when no local entry has the
        /// requested name.
        /// </summary>
        private readonly Dictionary<int, Material> _materialEntriesFromExternalDocuments;
        private readonly object _materialsLock = new object();

        #endregion

        #region ctor

        public LegacyNativeMaterialCache(ISollavexDocument document, IWrappedMaterialApi materialApi)
        {
            _document = document;
            _materialApi = materialApi;

            // Each entry costs one GetMaterial call at construction, and duplicate ids make
            // ToDictionary throw.
            _materialEntries = _materialApi.GetAllMaterialEntries(false).ToDictionary(entry => entry.Id, entry => new Material(entry, _materialApi.GetMaterial(entry.Id)));
            _materialEntriesFromExternalDocuments = _materialApi.GetAllMaterialEntries(true).ToDictionary(entry => entry.Id, entry => new Material(entry, _materialApi.GetMaterial(entry.Id)));

            _materialApi.MaterialListChanged += OnMaterialChanged;
            // List and content changes share one handler because both deliver
            // MaterialListChangedEventArgs and update the local dictionary.
            _materialApi.MaterialContentChanged += OnMaterialChanged;
            _materialApi.MaterialListFromExternalDocumentsChanged += OnMaterialListFromExternalDocumentsChanged;
        }

        #endregion ctor

        #region Implementation of INativeMaterialCache

        /// <inheritdoc />
        public NativeMaterial GetNativeMaterial(string materialName)
        {
            lock (_materialsLock)
            {
                if (string.IsNullOrEmpty(materialName))
                {
                    return null;
                }

                // A linear scan by name that checks local materials first; if several entries
                // share a name, the first one enumerated wins.
                var material = _materialEntries.Values.FirstOrDefault(v => v.Entry.Name == materialName)
                               ?? _materialEntriesFromExternalDocuments.Values.FirstOrDefault(v => v.Entry.Name == materialName);

                // Returns null when neither dictionary has the name.
                return material?.NativeMaterial;
            }
        }

        #endregion

        #region Cache Updating

        private void OnMaterialChanged(object sender, MaterialListChangedEventArgs args)
        {
            lock (_materialsLock)
            {
                var (isRefreshing, refreshed) = _document.GetRefreshedState();

                // Updates that arrive while the document is refreshing or not yet refreshed are
                // discarded here.
                if (isRefreshing || !refreshed)
                {
                    return;
                }

                var (changedMaterials, renamedMaterials) = UpdateMaterialCache(args.Materials, _materialEntries);

                if (changedMaterials.Any() || renamedMaterials.Any())
                {
                    MaterialsChanged?.Invoke(this, new MaterialsChangedEventArgs(changedMaterials, renamedMaterials));
                }
            }
        }

        private void OnMaterialListFromExternalDocumentsChanged(object sender, MaterialListChangedEventArgs args)
        {
            lock (_materialsLock)
            {
                var (isRefreshing, refreshed) = _document.GetRefreshedState();

                if (isRefreshing || !refreshed)
                {
                    return;
                }

                // Renames among external materials are ignored; only content changes and additions
                // are reported, with an empty rename array.
                var (changedMaterials, _) = UpdateMaterialCache(args.Materials, _materialEntriesFromExternalDocuments);

                if (changedMaterials.Any())
                {
                    MaterialsChanged?.Invoke(this, new MaterialsChangedEventArgs(changedMaterials, new RenamedMaterial[0]));
                }
            }
        }

        private (LegacyChangedMaterial[] changedMaterials, RenamedMaterial[] renamedMaterials) UpdateMaterialCache(MaterialEntry[] newMaterials, Dictionary<int, Material> oldMaterials)
        {
            // The event carries the complete entry list, so the dictionary is reconciled with it
            // by id rather than patched.
            var (addedMaterialIds, removedMaterialIds, persistedMaterialIds) = DiffMaterialIds(newMaterials.Select(d => d.Id).ToArray(), oldMaterials.Select(d => d.Key).ToArray());
            RemoveMaterials(removedMaterialIds, oldMaterials);
            var (changedMaterials, renamedMaterials) = UpdateMaterials(persistedMaterialIds, newMaterials, oldMaterials);
            var addedMaterials = AddMaterials(addedMaterialIds, newMaterials, oldMaterials);

            // Additions are reported as changes too, appended after the updated materials in the
            // returned array.
            return (changedMaterials.Concat(addedMaterials).ToArray(), renamedMaterials.ToArray());
        }

        private static (int[] addedMaterialIds, int[] removedMaterialIds, int[] persistedMaterialIds) DiffMaterialIds(int[] newIds, int[] oldIds)
        {
            var addedMaterialIds = newIds.Except(oldIds).ToArray();
            var removedMaterialIds = oldIds.Except(newIds).ToArray();
            // Kept ids are the new ids already cached; for example, new {2,5} and old {2,3} give
            // added {5}, removed {3} and kept {2}.
            var persistedMaterialIds = newIds.Except(addedMaterialIds).ToArray();
            return (addedMaterialIds, removedMaterialIds, persistedMaterialIds);
        }

        private static void RemoveMaterials(int[] removedIds, Dictionary<int, Material> materialEntries)
        {
            foreach (var removedId in removedIds)
            {
                materialEntries.Remove(removedId);
            }
        }

        private IEnumerable<LegacyChangedMaterial> AddMaterials(int[] addedIds, MaterialEntry[] newAllMaterials, Dictionary<int, Material> oldAllMaterials)
        {
            var changedMaterials = new List<LegacyChangedMaterial>();

            foreach (var addedMaterialId in addedIds)
            {
                var newMaterialEntry = newAllMaterials.Single(v => v.Id == addedMaterialId);
                // Every added id costs one native fetch, and its change record takes the name from
                // this fetched material rather than from the entry.
                var newMaterialFull = _materialApi.GetMaterial(addedMaterialId);

                oldAllMaterials.Add(addedMaterialId, new Material(newMaterialEntry, newMaterialFull));
                changedMaterials.Add(new LegacyChangedMaterial(newMaterialFull.Name, newMaterialFull));
            }

            return changedMaterials;
        }

        /// <summary>
        /// Each kept id falls into one of four cases: renamed only (a rename record), content
        /// changed only (a change record), both (both records), or neither (the stored Material is
        /// left untouched).
        /// </summary>
        private (IEnumerable<LegacyChangedMaterial> changedMaterials, IEnumerable<RenamedMaterial> renamedMaterials) UpdateMaterials(int[] changedCandidatesIds, MaterialEntry[] newAllMaterials, Dictionary<int, Material> oldAllMaterials)
        {
            var renamedMaterials = new List<RenamedMaterial>();
            var changedMaterials = new List<LegacyChangedMaterial>();

            foreach (var changedMaterialId in changedCandidatesIds)
            {
                var newMaterialEntry = newAllMaterials.Single(v => v.Id == changedMaterialId);

                var oldMaterial = oldAllMaterials[changedMaterialId];

                // Lazy defers the native fetch, so unchanged materials cost nothing and a material
                // that is both renamed and changed is fetched only once.
                var newMaterialFull = new Lazy<NativeMaterial>(() => _materialApi.GetMaterial(changedMaterialId));

                if (oldMaterial.Entry.Name != newMaterialEntry.Name)
                {
                    oldAllMaterials[changedMaterialId] = new Material(newMaterialEntry, newMaterialFull.Value);
                    renamedMaterials.Add(new RenamedMaterial(oldMaterial.Entry.Name, newMaterialEntry.Name));
                }

                // ContentHash alone decides whether a material counts as changed, and the change
                // record uses the new name.
                if (oldMaterial.Entry.ContentHash != newMaterialEntry.ContentHash)
                {
                    oldAllMaterials[changedMaterialId] = new Material(newMaterialEntry, newMaterialFull.Value);
                    changedMaterials.Add(new LegacyChangedMaterial(newMaterialEntry.Name, newMaterialFull.Value));
                }
            }

            return (changedMaterials, renamedMaterials);
        }

        #endregion

        #region IDisposable

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Removes all three subscriptions made in the constructor.
            _materialApi.MaterialListChanged -= OnMaterialChanged;
            _materialApi.MaterialContentChanged -= OnMaterialChanged;
            _materialApi.MaterialListFromExternalDocumentsChanged -= OnMaterialListFromExternalDocumentsChanged;
        }

        #endregion
    }
}
