/*
 * Reads the Eltador parameters that EltadorAssetFamilyCreator writes onto families and instances:
 * asset id and source, native and current heights, and the parametric options text. ExtractScale
 * derives a placement scale from the ratio of current to native height. GetTransformation combines
 * a base transform with the same axis swap the creator applies to mesh points, and a metre-to-foot
 * scale.
 */
using Autodesk.Revit.DB;
using Eltador.Assets;
using Eltador.Cad.Assets;
using Eltador.UnitConversion;
using GlmSharp;
using System;

namespace Eltador.Revit.Plugin.EltadorAssets
{
	public class EltadorAssetManager
	{
		private readonly IEltadorAssetFamilyCreator _assetFamilyCreator;

		private readonly ILogger _logger;

		/// <summary>
		/// These names must equal the string literals used in EltadorAssetFamilyCreator, or
		/// families it creates will not be recognized here.
		/// </summary>
		public const string AssetIdParameter = "EltadorAssetId";

		public const string AssetSourceParameter = "EltadorAssetSource";

		public const string AssetHeightParameter = "EltadorHeight";

		public const string NativeAssetHeightParameter = "EltadorNativeAssetHeight";

		public const string ParametricOptionsParameter = "EltadorParametricOptions";

		public EltadorAssetManager(IEltadorAssetFamilyCreator assetFamilyCreator, ILogger logger)
		{
			_assetFamilyCreator = assetFamilyCreator;
			_logger = logger;
		}

		/// <summary>
		/// Success needs only a parseable id. A missing source leaves Item2 at its default, and the
		/// result of parsing a present source is ignored.
		/// </summary>
		public bool TryGetAssetData(FamilySymbol familySymbol, out (Guid, AssetSourceType) assetData)
		{
			assetData = default((Guid, AssetSourceType));
			if (!familySymbol.TryGetParameterValue("EltadorAssetId", out string value))
			{
				return false;
			}
			if (!Guid.TryParse(value, out assetData.Item1))
			{
				return false;
			}
			if (familySymbol.TryGetParameterValue("EltadorAssetSource", out string value2))
			{
				AssetSourceTypeSerializer.TryParse(value2, ref assetData.Item2);
			}
			return true;
		}

		/// <summary>
		/// Gives the ratio of the current height to the native height, for example 6 ft over 3 ft
		/// gives 2. A result that is zero, negative, infinite or NaN falls back to 1.
		/// </summary>
		public double ExtractScale(FamilySymbol familySymbol, Element element)
		{
			double result = 1.0;
			// The result stays 1 unless the symbol has a native height and a current height is
			// found.
			if (familySymbol.TryGetParameter("EltadorNativeAssetHeight", out Parameter parameter) && TryGetHeightParameter(familySymbol, element, out Parameter height))
			{
				double num = parameter.AsDouble();
				result = height.AsDouble() / num;
				if (result <= 0.0 || double.IsNaN(result) || double.IsInfinity(result))
				{
					result = 1.0;
				}
			}
			return result;
		}

		public string ReadParametricOptions(Element element)
		{
			// Returns null when the element lacks the parameter.
			return element.LookupParameter("EltadorParametricOptions")?.AsString();
		}

		public void WriteParametricOptions(FamilyInstance familyInstance, string parametricOptions)
		{
			// A family without this parameter is logged and raised as ArgumentNullException.
			// EnsureParametricOptionsParameterExists can add the parameter to such a family.
			Parameter parameter = ((Element)familyInstance).LookupParameter("EltadorParametricOptions");
			if ((object)parameter == null)
			{
				_logger.LogError($"Asset {((Element)familyInstance).Name} {((Element)familyInstance).Id} family does not contain {"EltadorParametricOptions"}");
				throw new ArgumentNullException("parameter");
			}
			parameter.Set(parametricOptions ?? string.Empty);
		}

		public bool IsLinkedAsset(FamilySymbol familySymbol)
		{
			// Families named with the creator's prefix are never treated as linked, even if they
			// carry an asset id.
			if (familySymbol.FamilyName.StartsWith(_assetFamilyCreator.AssetDefinitionPrefix))
			{
				return false;
			}
			return TryGetAssetData(familySymbol, out _);
		}

		public static dmat4 GetTransformation(dmat4 baseTransformation, double scale)
		{
			// Scale is applied first, in feet (scale 2 becomes about 6.56), then the axis matrix
			// maps (x, y, z) to (x, -z, y), then the base transform.
			return baseTransformation * new dmat4(dvec3.UnitX, dvec3.UnitZ, -dvec3.UnitY) * dmat4.Scale(LengthUnitConverter.MeterToFoot(scale));
		}

		private bool TryGetHeightParameter(FamilySymbol familySymbol, Element element, out Parameter height)
		{
			// The instance's own EltadorHeight wins. The symbol's built-in height is the fallback
			// for families without it.
			height = element.LookupParameter("EltadorHeight");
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
