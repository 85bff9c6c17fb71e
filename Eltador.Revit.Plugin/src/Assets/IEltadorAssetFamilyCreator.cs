/*
 * Contract for getting or creating the family symbol of a placeable asset, adding the parametric
 * options parameter to a symbol, and linking an asset with options data to a symbol id.
 */
using Eltador.Cad.Assets;
using System.Runtime.CompilerServices;
using Eltador.Cad;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Assets
{
    public interface IEltadorAssetFamilyCreator
    {
        string AssetDefinitionPrefix { get; }
        FamilySymbol CreateOrGetAssetFamily(Document document, PlaceableAsset definition);
        void LinkAssetToFamily(Document document, PlaceableAsset asset, string parametricOptionsData, ElementId targetFamilySymbolId);
        void EnsureParametricOptionsParameterExists(FamilySymbol familySymbol);
    }
}
