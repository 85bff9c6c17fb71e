/*
 * Keeps a map from material id to name, filled from the material API when built and kept current
 * by handling the API's material list change event. Each event is diffed by id against the cached
 * keys: missing ids are dropped, ids present in both are checked for a new name, and new ids are
 * added. Renames are then raised through MaterialsChanged as old and new name pairs. Dispose
 * detaches the handler.
 */
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using MaterialEntry = Eltador.Sollavex.Plugin.Models.MaterialEntry;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    public class NativeMaterialCache : Disposable, INativeMaterialCache
    {
        private readonly ISollavexDocument _document;
        private readonly IWrappedMaterialApi _materialApi;
        private readonly Dictionary<int, string> _materialEntries;
        public event EventHandler<MaterialsChangedEventArgs> MaterialsChanged;

        public NativeMaterialCache(ISollavexDocument document, IWrappedMaterialApi materialApi)
        {
            _document = document;
            _materialApi = materialApi;

            // The cache is filled before the handler is attached; ToDictionary throws if the API
            // returns the same id twice.
            _materialEntries = _materialApi.GetAllMaterialEntries(false).ToDictionary(entry => entry.Id, entry => entry.Name);
            _materialApi.MaterialListChanged += OnMaterialListChanged;
        }

        public NativeMaterial GetNativeMaterial(string materialName)
        {
            return null;
        }

        private void OnMaterialListChanged(object sender, MaterialListChangedEventArgs args)
        {
            var (undoOpened, undoClosed) = _document.GetRefreshedState();
            // Events that arrive while an undo is open, or before one has closed, are skipped and
            // the cache stays unchanged until a later event passes this check.
            if (undoOpened || !undoClosed)
            {
                return;
            }

            // Copying the keys into an array gives the diff a fixed snapshot, since the steps
            // below change the dictionary.
            var cachedIds = _materialEntries.Select(d => d.Key).ToArray();
            var (added, removed, changedCandidates) = DiffMaterialIds(args.Materials.Select(d => d.Id).ToArray(), cachedIds);

            // Updating before adding keeps the name comparison on cached entries only, because
            // indexing a missing key would throw.
            RemoveMaterials(removed);
            var renamedMaterials = UpdateMaterials(changedCandidates, args.Materials).ToArray();
            AddMaterials(added, args.Materials);

            if (renamedMaterials.Any())
            {
                // Technically, this should be triggered in a different event than MaterialListChanged. But since we only cache material names, it is not needed
                MaterialsChanged?.Invoke(this, new MaterialsChangedEventArgs(Array.Empty<LegacyChangedMaterial>(), renamedMaterials));
            }
        }

        private static (int[] added, int[] removed, int[] changedCandidates) DiffMaterialIds(int[] newIds, int[] oldIds)
        {
            var added = newIds.Except(oldIds).ToArray();
            var removed = oldIds.Except(newIds).ToArray();
            // With new ids {1,2,4} and old ids {1,2,3}, added is {4}, removed is {3} and the
            // candidates are {1,2}.
            var changedCandidates = newIds.Except(added).ToArray();

            return (added, removed, changedCandidates);
        }

        private void RemoveMaterials(int[] removedIds)
        {
            foreach (var removedMaterialId in removedIds)
            {
                _materialEntries.Remove(removedMaterialId);
            }
        }

        /// <param name="allMaterials">All added and changed materials. This parameter is needed in case a material is changed and other materials are added</param>
        private void AddMaterials(int[] addedIds, MaterialEntry[] allMaterials)
        {
            foreach (var addedMaterialId in addedIds)
            {
                // Single throws if the id is absent from the event's list or appears in it more
                // than once.
                var entry = allMaterials.Single(v => v.Id == addedMaterialId);
                _materialEntries.Add(addedMaterialId, entry.Name);
            }
        }

        /// <param name="allMaterials">All added and changed materials. This parameter is needed in case a material is changed and other materials are added</param>
        private IEnumerable<RenamedMaterial> UpdateMaterials(int[] changedCandidatesIds, MaterialEntry[] allMaterials)
        {
            var renamedMaterials = new List<RenamedMaterial>();

            foreach (var changedMaterialId in changedCandidatesIds)
            {
                var entry = allMaterials.Single(v => v.Id == changedMaterialId);
                var oldName = _materialEntries[changedMaterialId];
                // Candidates whose name is unchanged produce no entry, so an event with only
                // additions or removals raises no MaterialsChanged.
                if (oldName != entry.Name)
                {
                    _materialEntries[changedMaterialId] = entry.Name;
                    renamedMaterials.Add(new RenamedMaterial(oldName, entry.Name));
                }
            }

            return renamedMaterials;
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching stops the API from calling this handler after disposal.
            _materialApi.MaterialListChanged -= OnMaterialListChanged;
        }
    }
}
