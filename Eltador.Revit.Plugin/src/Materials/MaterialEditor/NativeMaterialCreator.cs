/*
 * Creates Revit materials and gives them an appearance asset copied from a template material kept
 * in a family file. CreateMaterial and SetGenericAppearance each open a SafeTransaction on the
 * material's document, call ApplyTemplateAsset inside it and then commit. ApplyTemplateAsset
 * reuses the rendering asset cached in _genericAsset and opens the family file only when that
 * cache is empty or no longer valid. Each new appearance asset element gets a name that is unique
 * in its document, built by appending a counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor;

public class NativeMaterialCreator : INativeMaterialCreator
{
    private const string MaterialFamilyName = "EltadorMaterial";
    private const string MaterialTemplateName = "__ELTADOR_TEMPLATE";
    private readonly UIApplication _uiApplication;
    private readonly IEltadorFamilyPathHelper _familyPathHelper;
    private readonly IMaterialUpdater _materialUpdater;
    /// <summary>
    /// Rendering asset of the most recently created appearance element. It serves as the template
    /// for later materials while IsValidObject is true, so the family file is not opened each time.
    /// </summary>
    private Asset? _genericAsset;
    public NativeMaterialCreator(UIApplication uiApplication, IEltadorFamilyPathHelper familyPathHelper, IMaterialUpdater materialUpdater)
    {
        _uiApplication = uiApplication;
        _familyPathHelper = familyPathHelper;
        _materialUpdater = materialUpdater;
    }

    public Material CreateMaterial(Document document, string name)
    {
        Material material;
        using (SafeTransaction safeTransaction = new SafeTransaction(document, "Create new material"))
        {
            ElementId materialId = Material.Create(document, name);
            material = (Material)document.GetElement(materialId);
            ApplyTemplateAsset(material);
            // Defaults are set after the appearance asset is attached, inside the same
            // transaction, so both are committed together.
            _materialUpdater.SetDefaultValues(material);
            safeTransaction.Commit();
        }

        return material;
    }

    public void SetGenericAppearance(Material material)
    {
        using SafeTransaction transaction = new SafeTransaction(material.Document, "Create generic appearance for material");
        ApplyTemplateAsset(material);
        transaction.Commit();
    }

    private void ApplyTemplateAsset(Material material)
    {
        Document? templateDocument = null;
        string assetName;
        AppearanceAssetElement appearanceAssetElement;
        Asset? templateAsset = _genericAsset;
        try
        {
            if (templateAsset == null || !templateAsset.IsValidObject)
            {
                if (!_familyPathHelper.TryGetEltadorFamilyFilePath(MaterialFamilyName, out string materialFamilyFilePath))
                {
                    // Throwing here skips creation; the finally block still runs, but no template
                    // document is open yet.
                    throw new FileNotFoundException("EltadorMaterial file not found.");
                }

                templateDocument = _uiApplication.Application.OpenDocumentFile(materialFamilyFilePath);
                // First throws if the family holds no material with the template name, and the
                // finally block then closes the opened document.
                Material eltadorTemplateMaterial = new FilteredElementCollector(templateDocument).OfClass(typeof(Material))
                    .Cast<Material>().First(m => m.Name == MaterialTemplateName);
                templateAsset = ((AppearanceAssetElement)templateDocument.GetElement(eltadorTemplateMaterial.AppearanceAssetId)).GetRenderingAsset();
            }

            Document targetDocument = material.Document;
            assetName = GetUniqueAppearanceAssetElementName(targetDocument, material.Name);
            appearanceAssetElement = AppearanceAssetElement.Create(targetDocument, assetName, templateAsset);
            material.AppearanceAssetId = appearanceAssetElement.Id;
            // The cache is refreshed from the element just created in the target document, not
            // from the template document that is about to be closed.
            _genericAsset = appearanceAssetElement.GetRenderingAsset();
        }
        finally
        {
            // Runs on success and on failure, discarding the template document unsaved; the asset
            // has already been copied into the target document by then.
            templateDocument?.Close(false);
        }
    }

    private static string GetUniqueAppearanceAssetElementName(Document document, string requestedName)
    {
        // Collects the names of every appearance asset element in the document, so clashes can be
        // checked in a single lookup.
        HashSet<string> usedNames = new FilteredElementCollector(document).OfClass(typeof(AppearanceAssetElement)).Cast<AppearanceAssetElement>().Select(a => a.Name).ToHashSet();

        int suffix = 0;
        string requestedNameWithCounter = requestedName;
        // Example: if "Brick" and "Brick(1)" both exist, the loop tries "Brick(1)" and then
        // returns "Brick(2)".
        while (usedNames.Contains(requestedNameWithCounter))
        {
            suffix++;
            requestedNameWithCounter = string.Format("{0}({1})", requestedName, suffix); // !!! mustn't be localized
        }

        return requestedNameWithCounter;
    }
}
