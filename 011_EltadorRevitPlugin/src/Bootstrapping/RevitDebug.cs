/*
 * Turns an export id into readable debug text. It matches on the runtime type of the wrapped id
 * and, where possible, looks the element up in the Revit document or in a linked document.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.Revit;
using Eltador.Localization;

namespace Eltador.Revit.Plugin.Bootstrapping
{
    /// <summary>
    /// Implementation of the <see cref="ICadDebug"/> interface using the Revit API.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Functions in this class are used as debug functions only. Usage can be added and removed on demand.")]
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Functions in this class are used as debug functions only. Usage can be added and removed on demand.")]
    public class RevitDebug : ICadDebug
    {
        /// <inheritdoc/>
        public string FormatExportId(ICadDocument document, ExportId id)
        {
            // A hard cast: any other ICadDocument type throws here, while null passes through and
            // is guarded by the null-conditional calls below.
            RevitDocument revitDocument = (RevitDocument)document;
            revitDocument?.VerifyAccess();

            switch (id.Id)
            {
                case Guid guidId:
                    return Localization.Revit.ExportID_Random_Name;
                // A found element gives text such as its id followed by the element, its category
                // name and its name. A null category leaves that slot empty.
                case ElementId elementId:
                    if (revitDocument?.Document.GetElement(elementId) is Element element)
                    {
                        return $"{elementId} ({element}, {element.Category?.Name}, {element.Name})";
                    }

                    break;
                // The link instance is looked up in the host document first, then the element
                // inside that link's document. A missing link document falls through, the same as
                // a missing element.
                case ElementIdInLinkedProject elementIdInLinkedProject:
                    if (revitDocument?.Document.GetElement(elementIdInLinkedProject.LinkedProjectId) is RevitLinkInstance linkInstance)
                    {
                        if (linkInstance.GetLinkDocument()?.GetElement(elementIdInLinkedProject.ElementId) is Element linkedElement)
                        {
                            return $"{elementIdInLinkedProject} ({linkedElement}, {linkedElement.Category?.Name}, {linkedElement.Name})";
                        }
                    }

                    break;
                // An invalid LinkId means the symbol is in the host document, so the key is
                // re-formatted as a plain ElementId. Otherwise it becomes an
                // ElementIdInLinkedProject and takes the linked branch, so the recursion goes at
                // most one level deep.
                case InstanceDefinitionCache.CacheKey cacheKey:
                    if (cacheKey.LinkId == ElementId.InvalidElementId)
                    {
                        return FormatExportId(revitDocument, new ExportId(cacheKey.SymbolId));
                    }

                    return FormatExportId(document, new ExportId(new ElementIdInLinkedProject(cacheKey.LinkId, cacheKey.SymbolId)));
            }

            return id.ToString();
        }
    }
}
