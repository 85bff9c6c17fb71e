/*
 * Builds a V-Ray scene name for the Revit element behind each exported model path. The short name
 * comes from the element id, prefixed with the linked project id when the element sits in a link.
 * The path is slash-separated and nests that name under the element's category chain, then its
 * family and type, or its own name when it has no type.
 */
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin.RenderingSync.VRay
{
    public class RevitVRaySceneNamesParser
    {
        private readonly RevitUtils _revitUtils;

        public RevitVRaySceneNamesParser(RevitUtils revitUtils)
        {
            _revitUtils = revitUtils;
        }

        /// <summary>
        /// Maps every pathed definition to its scene name. A path given twice keeps the name built
        /// last, because the indexer overwrites; an empty array yields an empty dictionary.
        /// </summary>
        public Dictionary<EntityPath, Eltador.Cad.VRaySceneName> CreateVRaySceneNames(
            Autodesk.Revit.DB.Document document, PathedModelDefinition[] pathedModelDefinitions)
        {
            var vraySceneNames = new Dictionary<EntityPath, Eltador.Cad.VRaySceneName>();
            foreach (var pathedModelDefinition in pathedModelDefinitions)
            {
                var idOfElement = RevitUtils.FindIdOfElement(pathedModelDefinition.Path);
                vraySceneNames[pathedModelDefinition.Path] = CreateVRaySceneName(document, idOfElement);
            }

            return vraySceneNames;
        }

        private Eltador.Cad.VRaySceneName CreateVRaySceneName(Autodesk.Revit.DB.Document document, ExportId idOfElement)
        {
            // Slashes inside Revit names are replaced so that each category, family or type name
            // stays a single level of the slash-separated path.
            string FormatForVRay(string value)
            {
                return value.Replace('/', '_');
            }

            var idOfElementToExport = idOfElement.Id;
            // An element that cannot be resolved gets a default scene name instead of stopping the
            // whole batch.
            if (!_revitUtils.TryGetElement(document, idOfElement, out var element))
            {
                return new Eltador.Cad.VRaySceneName();
            }

            var name = $"Element_{element.Id}";
            if (idOfElementToExport is ElementIdInLinkedProject idInLinkedProject)
            {
                name = $"RevitLinkInstance_{idInLinkedProject.LinkedProjectId}_{name}";
            }

            var path = $"{element.Id}/{name}";

            if (element is Autodesk.Revit.DB.FamilyInstance instance)
            {
                var familyName = FormatForVRay(instance.Symbol.FamilyName);
                var typeName = FormatForVRay(instance.Symbol.Name);
                path = $"{familyName}/{typeName}/{path}";
            }
            else if (RevitUtils.TryGetElementType(element, out var type))
            {
                var familyName = FormatForVRay(type.FamilyName);
                var typeName = FormatForVRay(type.Name);
                path = $"{familyName}/{typeName}/{path}";
            }
            else
            {
                path = $"{FormatForVRay(element.Name)}/{path}";
            }

            // Walking up through parents prepends each category, so the root category ends up
            // first. For example, element 42 of type Generic in family Basic Wall under category
            // Walls gives Walls/Basic Wall/Generic/42/Element_42.
            var category = element.Category;
            while (category != null)
            {
                path = $"{FormatForVRay(category.Name)}/{path}";
                category = category.Parent;
            }

            return new Eltador.Cad.VRaySceneName(name, path, string.Empty);
        }
    }
}
