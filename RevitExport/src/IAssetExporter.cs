/*
 * Declares the asset export contract. Each Export method turns one Revit node or appearance
 * element into an ExportedAsset, and the two getters return an AssetLibrary from the Revit
 * application; ExportContext.Assets holds the instance in use.
 */
using static RevitExport.ExportContext;
using Autodesk.Revit.DB;

namespace RevitExport
{
    public interface IAssetExporter
    {
        ExportedAsset ExportRpcNode(Autodesk.Revit.DB.RPCNode node);
        ExportedAsset ExportLightNode(Autodesk.Revit.DB.LightNode node);
        ExportedAsset ExportAppearanceAsset(Autodesk.Revit.DB.AppearanceAssetElement element);
        ExportedAsset ExportMaterialNode(Autodesk.Revit.DB.MaterialNode node);
        ExportedAsset ExportMaterialAppearance(Autodesk.Revit.DB.MaterialNode node);
        AssetLibrary GetSchemaLibrary(Autodesk.Revit.ApplicationServices.Application application);
        AssetLibrary GetAssetLibrary(Autodesk.Revit.ApplicationServices.Application application);
    }
}
