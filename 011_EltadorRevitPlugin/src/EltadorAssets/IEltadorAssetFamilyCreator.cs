using Autodesk.Revit.DB;
using Eltador.Cad.Assets;

namespace Eltador.Revit.Plugin.EltadorAssets
{
    /// <summary>
    /// Provides method to process family Symbol
    /// </summary>
    public interface IEltadorAssetFamilyCreator
    {
        /// <summary>
        /// Prefix used to mark asset definitions.
        /// </summary>
        string AssetDefinitionPrefix { get; }

        /// <summary>
        /// Creates or gets a FamilySymbol for an asset
        /// </summary>
        /// <param name="document"></param>
        /// <param name="definition"></param>
        /// <returns>The family symbol</returns>
        FamilySymbol CreateOrGetAssetFamily(Document document, PlaceableAsset definition);

        /// <summary>
        /// Connects an asset element and a family symbol by importing the rfa file and setting corresponding properties
        /// </summary>
        /// <param name="document"></param>
        /// <param name="asset"></param>
        /// <param name="parametricOptionsData"></param>
        /// <param name="targetFamilySymbolId"></param>
        void LinkAssetToFamily(Document document, PlaceableAsset asset, string parametricOptionsData, ElementId targetFamilySymbolId);

        /// <summary>
        /// Ensures that a familySymbol contains the parameter for parametric options.
        /// Allows addition of the parameter without reloading the rfa
        /// </summary>
        /// <param name="familySymbol"></param>
        void EnsureParametricOptionsParameterExists(FamilySymbol familySymbol);
    }
}
