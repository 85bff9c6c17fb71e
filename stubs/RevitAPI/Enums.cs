// Stand-in for the Revit API (Autodesk.Revit.DB), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        Committed,
        RolledBack,
        Pending,
        Error,
        Proceed
    }

    public enum CategoryType
    {
        Invalid,
        Model,
        Annotation,
        Internal,
        AnalyticalModel
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    public enum ParameterType
    {
        Invalid,
        Text,
        Length,
        YesNo
    }

    public enum DisplayUnitType
    {
        DUT_UNDEFINED=-2
    }

    public enum AssetType
    {
        Appearance
    }

    public enum SunAndShadowType
    {
        StillImage,
        OneDayStudy,
        MultiDayStudy,
        Lighting,
        StillShadows
    }
}
