/*
 * Helpers over an AssetProperties collection: a text listing, a name search and a height in feet.
 * GetHeightInFeet tries "Height" as a distance converted to feet, then "RPCPlantHeight" as a raw
 * double. It returns 0.0 when neither is present or any step throws, for example on a cast to the
 * wrong property type.
 */
using System;
using Autodesk.Revit.DB.Visual;

namespace Eltador.Revit.Plugin.Materials;

internal static class AssetPropertiesExtensions
{
	public static string AsString(this AssetProperties ap)
	{
		// Each property adds one "name - ToString()" line ending in a newline, so an empty
		// collection yields an empty string.
		string props = string.Empty;
		for (int i = 0; i < ap.Size; i++)
		{
			AssetProperty property = ap.Get(i);
			props += $"{property.Name} - {((object)property).ToString()}\n";
		}
		return props;
	}

	/// <summary>
	/// A linear scan with a case-sensitive name match; it returns false for an empty collection.
	/// </summary>
	public static bool ContainsProperty(this AssetProperties ap, string propertyName)
	{
		for (int i = 0; i < ap.Size; i++)
		{
			if (ap.Get(i).Name == propertyName)
			{
				return true;
			}
		}
		return false;
	}

	public static double GetHeightInFeet(this AssetProperties assetProperties, ILogger logger)
	{
		try
		{
			if (ContainsProperty(assetProperties, "Height"))
			{
				AssetPropertyDistance? heightProperty = (AssetPropertyDistance)assetProperties.FindByName("Height");
				return heightProperty.ConvertDistanceToFeet(logger);
			}
			if (ContainsProperty(assetProperties, "RPCPlantHeight"))
			{
				AssetPropertyDouble? plantHeightProperty = (AssetPropertyDouble)assetProperties.FindByName("RPCPlantHeight");
				// The plant height is returned as stored, with no unit conversion.
				return plantHeightProperty.Value;
			}
			return 0.0;
		}
		catch (Exception)
		{
			return 0.0;
		}
	}
}
