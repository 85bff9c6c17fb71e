/*
 * Extension helpers that scan Revit AssetProperties by index to dump them as text, test for a name
 * and derive a height in feet.
 */
namespace Eltador.Revit.Plugin.Materials
{
  using System;
  using Autodesk.Revit.DB.Visual;

  internal static class AssetPropertiesExtensions
  {
    public static string AsString(this AssetProperties ap)
    {
      var str = string.Empty;

      for (int i = 0; i < ap.Size; i++)
      {
        var property = ap.Get(i);
        str += $"{property.Name} - {property}\n";
      }

      return str;
    }

    public static bool ContainsProperty(this AssetProperties ap, string propertyName)
    {
      for (int i = 0; i < ap.Size; i++)
      {
        // Matching is exact and case-sensitive; the first hit ends the scan.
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
        if (assetProperties.ContainsProperty("Height"))
        {
          return AssetPropertyExtensionMethods.ConvertDistanceToFeet((AssetPropertyDistance)assetProperties.FindByName("Height"), logger);
        }
        else if (assetProperties.ContainsProperty("RPCPlantHeight"))
        {
          // Read as a raw double with no unit conversion, unlike Height.
          return ((AssetPropertyDouble)assetProperties.FindByName("RPCPlantHeight")).Value;
        }
        else
        {
          return 0;
        }
      }
      catch (Exception)
      {
        // A failed cast or lookup yields 0, the same as when neither name exists.
        return 0;
      }
    }
  }
}
