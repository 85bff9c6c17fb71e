// Stand-in for the Revit API (Autodesk.Revit.DB.Visual), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB.Visual
{
    public class AssetProperties
    {
    }

    public class Asset : AssetProperties
    {
    }

    public class AssetProperty
    {
    }

    public class AssetPropertyString : AssetProperty
    {
    }

    public class AssetPropertyDistance : AssetProperty
    {
    }

    public class AssetPropertyInteger : AssetProperty
    {
    }

    public class AssetPropertyDouble : AssetProperty
    {
    }

    public class AssetPropertyInt64 : AssetProperty
    {
    }

    public class AssetPropertyUInt64 : AssetProperty
    {
    }

    public class AssetPropertyFloat : AssetProperty
    {
    }

    public class AssetPropertyEnum : AssetProperty
    {
    }

    public class AssetPropertyBoolean : AssetProperty
    {
    }

    public class AssetPropertyReference : AssetProperty
    {
    }

    public class AssetPropertyDoubleArray2d : AssetProperty
    {
    }

    public class AssetPropertyDoubleArray3d : AssetProperty
    {
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
    }

    public class AppearanceAssetEditScope
    {
    }

    public class UnifiedBitmap
    {
    }
}
