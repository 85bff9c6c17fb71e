/*
 * Reads the building and roof colour tags of an OSM element and parses them into WPF colors,
 * returning null when the tag is missing or cannot be parsed.
 */
using OsmSharp;
using System.Windows.Media;

namespace Eltador.SiteModels.OpenStreetMap
{
  public static class OpenStreetMapColorParser
  {
    private const string _osmTagNames_building_color = "building:colour";
    private const string _osmTagNames_roof_color = "roof:colour";

    public static Color? GetBuildingColor(OsmGeo building)
    {
      if (building.Tags.TryGetValue(_osmTagNames_building_color, out string colorName))
      {
        if (colorName.TryParseColor(out Color color))
        {
          return color;
        }
      };

      return null;
    }

    public static Color? GetRoofColor(OsmGeo building)
    {
      if (building.Tags.TryGetValue(_osmTagNames_roof_color, out string colorName))
      {
        if (colorName.TryParseColor(out Color color))
        {
          return color;
        }
      };

      return null;
    }

    private static bool TryParseColor(this string colorName, out Color color)
    {
      // Only the exact spelling "darkgrey" is rewritten to "darkgray" before parsing.
      if (colorName == "darkgrey")
      {
        colorName = "darkgray";
      }

      // Any exception from ConvertFromString is swallowed, so a name that cannot be parsed makes
      // the method return false with the default color.
      try
      {
        var parsedColor = ColorConverter.ConvertFromString(colorName);
        // The converter's result is only accepted when it is a Color.
        if (parsedColor is Color c)
        {
          color = c;
          return true;
        }
      }
      catch
      {
        // Intentionally left blank
      }

      color = default(Color);
      return false;
    }
  }
}
