/*
 * Reads named properties out of a Revit AssetProperties collection, fetching each entry by index
 * through RevitMultiVersion. AsString and ContainsProperty walk indices 0 to Size, and
 * GetHeightInFeet calls ContainsProperty first, then looks up the same name with FindByName and
 * casts the result.
 */
using Autodesk.Revit.Utility;

namespace Eltador.Revit.Plugin.Materials
{
    ///<summary>
    ///    Extension methods for the AssetProperties class.
    ///</summary>
    internal static class AssetPropertiesExtensions
    {
        public static string AsString(this AssetProperties ap)
        {
            string str = string.Empty;
            for (int i = 0; i < ap.Size; i++)
            {
                AssetProperty current = RevitMultiVersion.Get(ap, i);
                // Each entry becomes one line with its name, a dash and its own string form, so an
                // empty collection yields an empty string.
                str += string.Format("{0} - {1}\n", current.Name, current);
            }
            return str;
        }

        public static bool ContainsProperty(this AssetProperties ap, string propertyName)
        {
            for (int i = 0; i < ap.Size; i++)
            {
                AssetProperty current = RevitMultiVersion.Get(ap, i);
                // Names must match exactly, with case; the first match returns true.
                if (current.Name == propertyName)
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
                // Height is checked before RPCPlantHeight, so a converted distance takes priority;
                // the plant height double is returned without unit conversion.
                if (ContainsProperty(assetProperties, "Height"))
                {
                    return ((AssetPropertyDistance)RevitMultiVersion.FindByName(assetProperties, "Height")).ConvertDistanceToFeet(logger);
                }
                else if (ContainsProperty(assetProperties, "RPCPlantHeight"))
                {
                    return ((AssetPropertyDouble)RevitMultiVersion.FindByName(assetProperties, "RPCPlantHeight")).Value;
                }
                return 0.0;
            }
            catch (System.Exception)
            {
                // A failed cast or lookup gives 0.0, the same result as when neither name exists.
                return 0.0;
            }
        }
    }
}
