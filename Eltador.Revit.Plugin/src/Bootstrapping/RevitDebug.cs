/*
 * Turns an export id into readable debug text for a Revit document, matching the wrapped id by its
 * runtime type. Random Guid ids get a fixed label. Element ids found in the host or a linked
 * document show the element, its category and its name. Instance-definition cache keys are
 * rewritten as element ids and formatted again. Anything unmatched, including ids whose element
 * cannot be found, falls back to ToString, and a document that is neither null nor a RevitDocument
 * fails the cast.
 */
using System;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Export;

namespace Eltador.Revit.Plugin.Bootstrapping
{
    public class RevitDebug : ICadDebug
    {
        public string FormatExportId(ICadDocument document, ExportId id)
        {
            ((RevitDocument)document)?.VerifyAccess();

            switch (id.Id)
            {
                case Guid _:
                    return Eltador.Localization.Revit.ExportID_Random_Name;
                case ElementId elementId
                    when (document as RevitDocument)?.Document.GetElement(elementId) is { } element:
                    return $"{elementId} ({element}, {element.Category?.Name}, {element.Name})";
                case ElementIdInLinkedProject { LinkedProjectId: var linkedProjectId, ElementId: var originalElementId }
                    when (document as RevitDocument)?.Document.GetElement(linkedProjectId) is RevitLinkInstance linkInstance
                         && linkInstance.GetLinkDocument()?.GetElement(originalElementId) is { } element:
                    return $"{id.Id} ({element}, {element.Category?.Name}, {element.Name})";
                // A key with no link refers to a symbol in the host document, so it recurses with
                // the plain symbol id. The next case wraps all other keys as linked-project ids.
                case InstanceDefinitionCache.CacheKey { LinkId: var linkId } cacheKey
                    when linkId == ElementId.InvalidElementId:
                    return FormatExportId(document, new ExportId(cacheKey.SymbolId));
                case InstanceDefinitionCache.CacheKey cacheKey:
                    return FormatExportId(document,
                                          new ExportId(
                                              new ElementIdInLinkedProject(cacheKey.LinkId,
                                                                           cacheKey.SymbolId)));
                default:
                    return id.ToString();
            }
        }
    }
}
