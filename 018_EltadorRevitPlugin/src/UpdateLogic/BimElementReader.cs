/*
 * Turns an exported world tree into BIM element objects, one for each Revit element that owns part
 * of the tree. The model paths from a TreeDifferences built from null and the tree are grouped by
 * the nearest Revit element id found on each path. Each id is resolved in the document, following
 * links into linked documents, and the factory builds an element from it and the group's tree
 * paths. Ids that can't be resolved are logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Eltador.Cad.Bim;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Export;
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin.UpdateLogic
{
    public class BimElementReader
    {
        private readonly RevitBimElementFactory _bimElementFactory;
        private readonly ILogger _logger;

        public BimElementReader(RevitBimElementFactory bimElementFactory, ILogger logger)
        {
            _bimElementFactory = bimElementFactory;
            _logger = logger;
        }

        public IBimElement[] GetBimElements(ExportedModelInstance worldTree, RevitDocument document)
        {
            var groupedModelDefinitions =
                from modelDefinition in new TreeDifferences(null, worldTree).AddedModels
                group modelDefinition.Path by FindBimElementIdInPath(modelDefinition.Path) into g
                select g;

            // Keys come from distinct groups, so Add never meets a duplicate key here.
            var bimElementCache = new Dictionary<ExportId, RevitBimElement>();

            foreach (var modelDefinitionGroup in groupedModelDefinitions)
            {
                var treePaths = modelDefinitionGroup.Select(path => path.ToTreePath()).ToArray();
                // A failed lookup only skips this group; the remaining groups are still processed.
                if (!TryGetElement(document.Document, modelDefinitionGroup.Key, out var element))
                {
                    this._logger.LogWarning($"Could not resolve BimElementId {modelDefinitionGroup.Key}");
                    continue;
                }

                var bimElement = this._bimElementFactory.CreateBimElement(document, element, treePaths);
                bimElementCache.Add(modelDefinitionGroup.Key, bimElement);
            }

            return bimElementCache.Select(kvp => (IBimElement)kvp.Value).ToArray();
        }

        /// <summary>
        /// A linked id first finds its RevitLinkInstance in the host document, then looks up the
        /// inner id in that link's document, which may be null and gives false. A Revit
        /// InternalException is logged and becomes false; the ArgumentException for any other id
        /// type is outside that catch and propagates.
        /// </summary>
        private bool TryGetElement(Document document, ExportId bimElementId, out Element element)
        {
            try
            {
                switch (bimElementId.Id)
                {
                    case ElementIdInLinkedProject linkedElementId:
                        {
                            if (!(document.GetElement(linkedElementId.LinkedProjectId) is RevitLinkInstance linkInstance))
                            {
                                element = null;
                                return false;
                            }

                            var linkedDocument = linkInstance.GetLinkDocument();
                            element = linkedDocument?.GetElement(linkedElementId.ElementId);
                            return element != null;
                        }

                    case ElementId elementId:
                        element = document.GetElement(elementId);
                        return element != null;

                    default:
                        throw new System.ArgumentException("Id has invalid type");
                }
            }
            catch (InternalException internalException)
            {
                this._logger.LogException(internalException);
                element = null;
                return false;
            }
        }

        /// <summary>
        /// Walks from the path toward the root, starting with the path's own id. If a leaf's id is
        /// neither kind but its parent's is an ElementId, the parent's id is returned. A path with
        /// no such id yields default(ExportId).
        /// </summary>
        private static ExportId FindBimElementIdInPath(EntityPath path)
        {
            while (path != null && !IsExportIdOfBimElement(path.InstanceId))
            {
                path = path.Parent;
            }

            return path?.InstanceId ?? default;
        }

        private static bool IsExportIdOfBimElement(ExportId exportId)
        {
            switch (exportId.Id)
            {
                case ElementIdInLinkedProject _:
                case ElementId _:
                    return true;
                default:
                    return false;
            }
        }
    }
}
