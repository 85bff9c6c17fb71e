/*
 * Pushes mesh lights into a plugin session and re-applies selection for the resulting items.
 * Synchronize passes each MeshLight to MapLight. MapLight asks the resolver whether the light can
 * be resolved against the placements dictionary and builds the resolved resource. It calls
 * SelectItem if the session already reports that Id as selected, then passes the resource to
 * Initialize.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.Models;

namespace MaterialConversion
{
    public sealed class VisibilitySynchronizer : ILightEventBinder
    {
        private readonly IPluginSession _placementsCache;
        private readonly ISceneResolver _assetChangedDetector;

        public VisibilitySynchronizer(
            IPluginSession placementsCache,
            ISceneResolver assetChangedDetector)
        {
            _placementsCache = placementsCache;
            _assetChangedDetector = assetChangedDetector;
        }

        public void Synchronize(
            IEnumerable<LightBase> plugInPropertiesList,
            IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> placementsPerTypeId)
        {
            // OfType keeps only MeshLight entries, so other LightBase types and null entries are
            // skipped.
            foreach (var properties in plugInPropertiesList.OfType<MeshLight>())
            {
                MapLight(properties, placementsPerTypeId);
            }
        }

        private void MapLight(
            MeshLight light,
            IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> placementsPerTypeId)
        {
            if (_assetChangedDetector.IsResolvable(light, placementsPerTypeId))
            {
                var resource = _assetChangedDetector.CreateResolved(light);
                if (_placementsCache.IsSelected(resource.Id))
                {
                    _placementsCache.SelectItem(resource.Id);
                }

                _placementsCache.Initialize(resource);
            }
        }

        public void RemoveObjects(IEnumerable<VgsId> changes)
        {
            // Each id is checked on its own, so a repeated id is checked and selected again, and
            // ids the session does not report as selected are left alone.
            foreach (var change in changes)
            {
                if (_placementsCache.IsSelected(change))
                {
                    _placementsCache.SelectItem(change);
                }
            }
        }
    }
}
