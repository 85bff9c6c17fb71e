/*
 * Builds one BIM element per Revit element referenced by the models added in a world tree.
 * Instance paths are grouped by the element id found in each path. Each id is resolved in the
 * given document and wrapped by the factory together with its instance ids, which the flat world
 * context maps. Ids that cannot be resolved are logged and skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Eltador.Cad.Bim;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Revit.Plugin.DependencyInjection;
using Eltador.Revit.Plugin.Documents;
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin.Bim
{
    public class BimElementReader
    {
        private readonly RevitBimElementFactory _bimElementFactory;
        private readonly RevitUtils _revitUtils;
        private readonly ILogger _logger;


        public BimElementReader(RevitBimElementFactory bimElementFactory, RevitUtils revitUtils, ILogger logger)
        {
            _bimElementFactory = bimElementFactory;
            _revitUtils = revitUtils;
            _logger = logger;
        }

        public IBimElement[] GetBimElements(ExportedModelInstance worldTree, RevitDocument document, FlatWorldContext worldContext)
        {
            var difference = new TreeDifferences(null, worldTree);
            // Grouping by element id collapses several instance paths that point at the same
            // element into one group. Two placements of one element therefore give a single BIM
            // element carrying both instance ids.
            var bimElementIdsToInstanceIds = difference.AddedModels
                .GroupBy(x => RevitUtils.FindIdOfElement(x.Path), x => x.Path);
            var bimElements = new Dictionary<ExportId, RevitBimElement>();
            foreach (var bimElementInstanceGroup in bimElementIdsToInstanceIds)
            {
                // Each path in the group is mapped to its flat world instance id, so the BIM
                // element knows every placement it belongs to.
                var associatedInstanceIds = bimElementInstanceGroup.Select(worldContext.MapInstanceId).ToArray();

                if (!_revitUtils.TryGetElement(document.Document, bimElementInstanceGroup.Key, out var element))
                {
                    _logger.LogWarning($"Could not resolve BimElementId {bimElementInstanceGroup.Key}");
                    continue;
                }

                var bimElement = _bimElementFactory.CreateBimElement(document, element, associatedInstanceIds);
                // Add throws on a duplicate key, but GroupBy keys are distinct, so each key
                // arrives here at most once.
                bimElements.Add(bimElementInstanceGroup.Key, bimElement);
            }

            // Only successfully resolved elements are returned, so the result can be shorter than
            // the number of groups.
            return bimElements.Select(kvp => (IBimElement)kvp.Value).ToArray();
        }
    }
}
