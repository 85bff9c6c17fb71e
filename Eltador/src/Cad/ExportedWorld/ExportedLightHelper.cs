/*
 * Builds a default display name for a light from its type and persistent id, joined with an
 * underscore.
 */
namespace Eltador.Cad.ExportedWorld;

public static class ExportedLightHelper
{
    public enum ExportedLightType
    {
        SpotLight,
        PointLight,
        RectangularLight,
        LinearLight,
        DiskLight,
        IesLight,
        Unspecified,
    }

    /// <summary>
    /// Example: PointLight with "42" gives "PointLight_42"; Unspecified with "7" gives
    /// "Unspecified_7".
    /// </summary>
    public static string GetDefaultName(ExportedLightType lightType, string persistentId)
    {
        // Kept for values outside the declared members, such as an integer cast to this enum,
        // giving "UnknownLightType_<id>".
        var typeString = "UnknownLightType";

        switch (lightType)
        {
            case ExportedLightType.SpotLight:
                typeString = "SpotLight";
                break;

            case ExportedLightType.PointLight:
                typeString = "PointLight";
                break;

            case ExportedLightType.RectangularLight:
                typeString = "RectangularLight";
                break;

            case ExportedLightType.LinearLight:
                typeString = "LinearLight";
                break;

            case ExportedLightType.DiskLight:
                typeString = "DiskLight";
                break;

            case ExportedLightType.IesLight:
                typeString = "IesLight";
                break;

            case ExportedLightType.Unspecified:
                typeString = ExportedLightType.Unspecified.ToString();
                break;
        }

        return typeString + "_" + persistentId;
    }
}
