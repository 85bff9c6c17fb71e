/*
 * Contract for getting a placeable asset's family symbol, linking an asset and its parametric
 * options data to a symbol, and ensuring the options parameter exists.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Assets;

namespace Eltador.Revit.Plugin.EltadorAssets
{
   public interface IEltadorAssetFamilyCreator
   {
      string AssetDefinitionPrefix { get; }
      FamilySymbol CreateOrGetAssetFamily(Document document, PlaceableAsset definition);
      void LinkAssetToFamily(Document document, PlaceableAsset asset, string parametricOptionsData, ElementId targetFamilySymbolId);
      void EnsureParametricOptionsParameterExists(FamilySymbol familySymbol);
   }
}
