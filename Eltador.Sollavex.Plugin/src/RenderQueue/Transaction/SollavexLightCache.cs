/*
 * Turns mesh lights that the parser accepts as geometric into luminous materials held in the
 * shared materials collection, and removes them again by id. Each accepted light replaces any
 * material already stored under the same id, because the collection's Add needs the id to be
 * absent.
 */
using System.Collections.Generic;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.ArtificialLight;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction;

public sealed class SollavexLightCache : ISollavexLightCache
{
    private readonly ISollavexLightParser _lightParser;
    private readonly ISollavexModifiableMaterialsCollection _materialCollection;

    public SollavexLightCache(ISollavexModifiableMaterialsCollection materialCollection, ISollavexLightParser lightParser)
    {
        _materialCollection = materialCollection;
        _lightParser = lightParser;
    }

    public void AddLights(IEnumerable<SollavexMeshLight> lights, ExportedTessellations tessellations)
    {
        foreach (var meshLight in lights)
        {
            AddLight(meshLight, tessellations);
        }
    }

    private void AddLight(SollavexMeshLight meshLight, ExportedTessellations tessellations)
    {
        // Lights that are not geometric for the given tessellations add nothing.
        if (!_lightParser.IsGeometricLight(meshLight, tessellations))
        {
            return;
        }

        var luminousMaterial = _lightParser.CreateLuminousMaterial(meshLight);
        if (_materialCollection.Contains(luminousMaterial.Id))
        {
            _materialCollection.Remove(luminousMaterial.Id);
        }

        _materialCollection.Add(luminousMaterial);
    }

    public void RemoveLights(IEnumerable<VgsId> lightIds)
    {
        foreach (var id in lightIds)
        {
            // Ids with no stored material are skipped, so removing an unknown or already removed
            // light does nothing.
            if (_materialCollection.Contains(id))
            {
                _materialCollection.Remove(id);
            }
        }
    }
}
