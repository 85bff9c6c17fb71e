/*
 * Matches the host's material entries for a document against the wrapped materials kept for it,
 * pairing them by id. Wrappers for removed ids are dropped, and wrappers whose name or content
 * hash differs get the new entry. New wrappers are built for added ids. The list is updated in
 * place, and the matching events are queued in that order and raised only after every change is
 * made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Async;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using MaterialEntry = Eltador.Sollavex.Plugin.Models.MaterialEntry;

namespace Eltador.Sollavex.Plugin
{
    public partial class SollavexMaterials
    {
        /// <summary>
        /// Brings the document's wrapped materials in line with the host's list: removed, changed
        /// (name or content hash) and added materials, raised in that order.
        /// </summary>
        private void SynchronizeMaterials(ICadDocument document, MaterialEntry[] newMaterials)
        {
            // A document with no entry in _materials is not tracked, so it is left alone and no
            // events are raised.
            if (!_materials.TryGetValue(document, out var materials))
            {
                return;
            }

            var (added, removed, candidates) = DiffMaterialIds(
                newMaterials.Select(m => m.Id).ToArray(), materials.Select(m => m.MaterialEntry.Id).ToArray());

            var events = new List<EventArgs>();

            foreach (var id in removed)
            {
                // Single throws when the id matches no wrapper or more than one, so ids must be
                // unique within the list.
                var material = materials.Single(m => m.MaterialEntry.Id == id);
                materials.Remove(material);
                events.Add(new MaterialRemovedEventArgs { Material = material });
            }

            foreach (var id in candidates)
            {
                var newEntry = newMaterials.Single(m => m.Id == id);
                var material = materials.Single(m => m.MaterialEntry.Id == id);
                // Only the name and the content hash mark an entry as changed; a difference in any
                // other field is neither stored nor reported.
                if (material.MaterialEntry.Name != newEntry.Name || material.MaterialEntry.ContentHash != newEntry.ContentHash)
                {
                    // The same wrapper object is kept and only its entry is swapped, so holders of
                    // the wrapper see the new data.
                    material.MaterialEntry = newEntry;
                    events.Add(new MaterialChangedEventArgs { Material = material });
                }
            }

            foreach (var id in added)
            {
                // The cast throws InvalidCastException if the factory returns any other material
                // type.
                var material = (SollavexMaterial)_materialFactory.CreateMaterial(document, newMaterials.Single(m => m.Id == id));
                materials.Add(material);
                events.Add(new MaterialAddedEventArgs { Material = material });
            }

            if (events.Count > 0)
            {
                // Raising is not awaited; a failure is only logged, and a failure never undoes the
                // list changes already made.
                RaiseEventsAsync(events).FireAndForget(e => _logger.LogException(e));
            }
        }
    }
}
