using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using Eltador.Cad.Assets;
using Eltador.UnitConversion;

using GlmSharp;

namespace Eltador.Revit.Plugin.Assets
{
    /// <summary>
    /// Collects and provides data related to linked Eltador assets/trees.
    /// </summary>
    public class EltadorAssetManager
    {
        /// <summary>
        /// Blacklisted asset ids which should not be processed.
        /// </summary>
        private static readonly HashSet<Guid> BlacklistedAssetIds = new HashSet<Guid>
        {
            new Guid("23efc80e-e98d-4899-aace-be0f73410d95"),
            new Guid("24fbf250-8949-472a-94c1-878721d6ca38"),
            new Guid("db719192-b90c-4660-ba40-94190e05eee8"),
            new Guid("9a2515cf-6cd3-4260-a67f-7450db5756f6"),
            new Guid("cc57aa7f-b89e-4dca-b2a4-2830d15a8e54"),
            new Guid("8662997b-b9ec-41f6-98cf-1f1450b342e2"),
            new Guid("5a0c4faf-39a2-41f0-9b93-aea3136022fc"),
            new Guid("7b42cfec-c584-4324-93b8-c32441cf6f89"),
            new Guid("1b1b1016-e5fc-4aca-8c45-6b36e22a1079"),
            new Guid("5140cd1d-e7af-4978-969c-4571098e761f")
        };

        private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;
        private readonly ILogger _logger;

        public const string AssetIdParameter = "EltadorAssetId";
        public const string AssetSourceParameter = "EltadorAssetSource";
        public const string AssetHeightParameter = "EltadorHeight";
        public const string NativeAssetHeightParameter = "EltadorNativeAssetHeight";
        public const string ParametricOptionsParameter = "EltadorParametricOptions";

        /// <inheritdoc cref="EltadorAssetManager"/>
        public EltadorAssetManager(IEltadorAssetFamilyCreator assetFamilyCreator, ILogger logger)
        {
            _assetFamilyCreator = assetFamilyCreator;
            _logger = logger;
        }

        /// <summary>
        /// Tries to extract asset data from parameters, if possible.
        /// </summary>
        /// <returns><see langword="false"/> if EltadorAssetId parameter not found or invalid, otherwise <see langword="true"/></returns>
        public bool TryGetAssetData(FamilySymbol familySymbol, out (Guid AssetId, AssetSourceType AssetSource) assetData)
        {
            assetData = default;
            // Returns false when the id is missing or is not a GUID. In that case assetData stays
            // at its default.
            if (!familySymbol.TryGetParameterValue(AssetIdParameter, out string id) ||
                !Guid.TryParse(id, out assetData.AssetId))
            {
                return false;
            }

            // The parse result is ignored, so a source that cannot be parsed leaves the source at
            // its default value while the method still returns true.
            if (familySymbol.TryGetParameterValue(AssetSourceParameter, out var source))
            {
                AssetSourceTypeSerializer.TryParse(source, out assetData.AssetSource);
            }
            else if (BlacklistedAssetIds.Contains(assetData.AssetId))
            {
                _logger.LogWarning($"Ignoring blacklisted asset {assetData.AssetId}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates the ratio of asset height to native height.
        /// </summary>
        /// <remarks>If parameter values or computed result are not valid, returns 1 by default.</remarks>
        public double ExtractScale(FamilySymbol familySymbol, Element element)
        {
            double scale = 1;

            if (familySymbol.TryGetParameter(NativeAssetHeightParameter, out var nativeHeight) &&
                TryGetHeightParameter(familySymbol, element, out var height))
            {
                var nativeValue = nativeHeight.AsDouble();
                scale = height.AsDouble() / nativeValue;
                // Guards against a zero or negative native height: x/0 gives Infinity and 0/0
                // gives NaN, both of which are caught.
                if (scale <= 0 || double.IsNaN(scale) || double.IsInfinity(scale))
                {
                    scale = 1;
                }
            }

            return scale;
        }

        /// <summary>
        /// Tries to read parametric options parameter value, if present.
        /// </summary>
        public string ReadParametricOptions(Element element)
        {
            var parameter = element.LookupParameter(ParametricOptionsParameter);
            return parameter?.AsString();
        }

        /// <summary>
        /// Writes parametric options parameter value. Requires that linked asset has the parameter at the family level.
        /// </summary>
        public void WriteParametricOptions(FamilyInstance familyInstance, string parametricOptions)
        {
            var parameter = familyInstance.LookupParameter(ParametricOptionsParameter);
            if (parameter == null)
            {
                _logger.LogError($"Asset {familyInstance.Name} {familyInstance.Id} family does not contain {ParametricOptionsParameter}");
                // Throws when the family does not have the parameter.
                // EnsureParametricOptionsParameterExists adds it to the family.
                throw new ArgumentNullException(nameof(parameter));
            }

            parameter.Set(parametricOptions ?? string.Empty);
        }

        /// <returns>True if passed family symbol contains asset id data and not an asset definition family.</returns>
        public bool IsLinkedAsset(FamilySymbol familySymbol)
        {
            // Families whose names start with the definition prefix are excluded even when they
            // carry an asset id.
            return !familySymbol.FamilyName.StartsWith(_assetFamilyCreator.AssetDefinitionPrefix)
                && TryGetAssetData(familySymbol, out _);
        }

        /// <summary>
        /// Creates a new transformation from the base transformation and the scale.
        /// </summary>
        public static dmat4 GetTransformation(dmat4 baseTransformation, double scale)
        {
            // The axis matrix maps the asset's y-up frame to Revit's z-up frame, and the scale is
            // converted from meters to feet. For example, a scale of 1 becomes about 3.28.
            return baseTransformation * new dmat4(dvec3.UnitX, dvec3.UnitZ, -dvec3.UnitY) * dmat4.Scale(LengthUnitConverter.MeterToFoot(scale));
        }

        /// <summary>
        /// Tries to retrieve asset height parameter; falls back on default Height parameter in case asset height is not specified.
        /// </summary>
        private bool TryGetHeightParameter(FamilySymbol familySymbol, Element element, out Parameter height)
        {
            // The instance-level height is tried first, and only if it is missing does the type's
            // built-in height parameter serve as the fallback.
            height = element.LookupParameter(AssetHeightParameter);
            if (height != null)
            {
                return true;
            }

            height = familySymbol.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT);
            if (height != null)
            {
                return true;
            }

            return false;
        }
    }
}
