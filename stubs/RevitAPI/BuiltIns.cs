// Stand-in for the Revit API (Autodesk.Revit.DB built-in ids, units and labels), the host program's own library:
// only the values the Eltador Revit plug-in names.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_AnalysisDisplayStyle = -2000100,
        OST_AnalysisResults = -2000101,
        OST_Cameras = -2000102,
        OST_Casework = -2000103,
        OST_Ceilings = -2000104,
        OST_Columns = -2000105,
        OST_CurtainWallMullions = -2000106,
        OST_CurtainWallPanels = -2000107,
        OST_Doors = -2000108,
        OST_FurnitureSystems = -2000109,
        OST_GenericModel = -2000110,
        OST_LightingFixtures = -2000111,
        OST_Mass = -2000112,
        OST_Planting = -2000113,
        OST_PlumbingFixtures = -2000114,
        OST_RvtLinks = -2000115,
        OST_SectionBox = -2000116,
        OST_Site = -2000117,
        OST_SpecialityEquipment = -2000118,
        OST_Stairs = -2000119,
        OST_Topography = -2000120,
        OST_Views = -2000121,
        OST_Walls = -2000122,
        OST_Windows = -2000123,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_INSTANCE_COMMENTS = -1000100,
        CASEWORK_HEIGHT = -1000101,
        ELEM_TYPE_PARAM = -1000102,
        INSTANCE_ELEVATION_PARAM = -1000103,
        LEADER_CURVE_ELBOW = -1000104,
        RBS_DUCT_SYSTEM_TYPE_PARAM = -1000105,
        RBS_PIPING_SYSTEM_TYPE_PARAM = -1000106,
        REMOTE_FAMILY_TYPE_NAME = -1000107,
        VIEW_PHASE = -1000108,
        VIEW_PHASE_FILTER = -1000109,
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_TEXT = -5000100
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Acres => new ForgeTypeId("autodesk.unit.unit:acres");
        public static ForgeTypeId Amperes => new ForgeTypeId("autodesk.unit.unit:amperes");
        public static ForgeTypeId Candelas => new ForgeTypeId("autodesk.unit.unit:candelas");
        public static ForgeTypeId CandelasPerSquareMeter => new ForgeTypeId("autodesk.unit.unit:candelasPerSquareMeter");
        public static ForgeTypeId Centimeters => new ForgeTypeId("autodesk.unit.unit:centimeters");
        public static ForgeTypeId CubicCentimeters => new ForgeTypeId("autodesk.unit.unit:cubicCentimeters");
        public static ForgeTypeId CubicFeet => new ForgeTypeId("autodesk.unit.unit:cubicFeet");
        public static ForgeTypeId CubicInches => new ForgeTypeId("autodesk.unit.unit:cubicInches");
        public static ForgeTypeId CubicMeters => new ForgeTypeId("autodesk.unit.unit:cubicMeters");
        public static ForgeTypeId CubicMillimeters => new ForgeTypeId("autodesk.unit.unit:cubicMillimeters");
        public static ForgeTypeId CubicYards => new ForgeTypeId("autodesk.unit.unit:cubicYards");
        public static ForgeTypeId Currency => new ForgeTypeId("autodesk.unit.unit:currency");
        public static ForgeTypeId Decimeters => new ForgeTypeId("autodesk.unit.unit:decimeters");
        public static ForgeTypeId Degrees => new ForgeTypeId("autodesk.unit.unit:degrees");
        public static ForgeTypeId Feet => new ForgeTypeId("autodesk.unit.unit:feet");
        public static ForgeTypeId FeetFractionalInches => new ForgeTypeId("autodesk.unit.unit:feetFractionalInches");
        public static ForgeTypeId FractionalInches => new ForgeTypeId("autodesk.unit.unit:fractionalInches");
        public static ForgeTypeId Gradians => new ForgeTypeId("autodesk.unit.unit:gradians");
        public static ForgeTypeId Hectares => new ForgeTypeId("autodesk.unit.unit:hectares");
        public static ForgeTypeId Hertz => new ForgeTypeId("autodesk.unit.unit:hertz");
        public static ForgeTypeId Inches => new ForgeTypeId("autodesk.unit.unit:inches");
        public static ForgeTypeId Kelvin => new ForgeTypeId("autodesk.unit.unit:kelvin");
        public static ForgeTypeId Kilograms => new ForgeTypeId("autodesk.unit.unit:kilograms");
        public static ForgeTypeId Liters => new ForgeTypeId("autodesk.unit.unit:liters");
        public static ForgeTypeId Lumens => new ForgeTypeId("autodesk.unit.unit:lumens");
        public static ForgeTypeId LumensPerWatt => new ForgeTypeId("autodesk.unit.unit:lumensPerWatt");
        public static ForgeTypeId Lux => new ForgeTypeId("autodesk.unit.unit:lux");
        public static ForgeTypeId Meters => new ForgeTypeId("autodesk.unit.unit:meters");
        public static ForgeTypeId Millimeters => new ForgeTypeId("autodesk.unit.unit:millimeters");
        public static ForgeTypeId OhmMeters => new ForgeTypeId("autodesk.unit.unit:ohmMeters");
        public static ForgeTypeId Percentage => new ForgeTypeId("autodesk.unit.unit:percentage");
        public static ForgeTypeId PoundsMass => new ForgeTypeId("autodesk.unit.unit:poundsMass");
        public static ForgeTypeId Radians => new ForgeTypeId("autodesk.unit.unit:radians");
        public static ForgeTypeId RadiansPerSecond => new ForgeTypeId("autodesk.unit.unit:radiansPerSecond");
        public static ForgeTypeId Seconds => new ForgeTypeId("autodesk.unit.unit:seconds");
        public static ForgeTypeId SquareCentimeters => new ForgeTypeId("autodesk.unit.unit:squareCentimeters");
        public static ForgeTypeId SquareFeet => new ForgeTypeId("autodesk.unit.unit:squareFeet");
        public static ForgeTypeId SquareInches => new ForgeTypeId("autodesk.unit.unit:squareInches");
        public static ForgeTypeId SquareMeters => new ForgeTypeId("autodesk.unit.unit:squareMeters");
        public static ForgeTypeId SquareMillimeters => new ForgeTypeId("autodesk.unit.unit:squareMillimeters");
        public static ForgeTypeId Tonnes => new ForgeTypeId("autodesk.unit.unit:tonnes");
        public static ForgeTypeId UsGallons => new ForgeTypeId("autodesk.unit.unit:usGallons");
        public static ForgeTypeId UsTonnesMass => new ForgeTypeId("autodesk.unit.unit:usTonnesMass");
        public static ForgeTypeId VoltAmperes => new ForgeTypeId("autodesk.unit.unit:voltAmperes");
        public static ForgeTypeId Volts => new ForgeTypeId("autodesk.unit.unit:volts");
        public static ForgeTypeId Watts => new ForgeTypeId("autodesk.unit.unit:watts");
    }

    public static class UnitUtils
    {
        /// <summary>Internal units are feet; the factor of each unit the plug-in converts to or from.</summary>
        private static double FeetPer(ForgeTypeId unit) => unit.TypeId.Split(':').Last() switch
        {
            "meters" => 1 / 0.3048,
            "centimeters" => 1 / 30.48,
            "millimeters" => 1 / 304.8,
            "decimeters" => 1 / 3.048,
            "inches" => 1 / 12.0,
            _ => 1.0,
        };

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unit) => value / FeetPer(unit);

        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => value * FeetPer(unit);

        public static double Convert(double value, ForgeTypeId from, ForgeTypeId to) => ConvertFromInternalUnits(ConvertToInternalUnits(value, from), to);
    }

    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameter parameter) => parameter.ToString();
        public static string GetLabelFor(BuiltInCategory category) => category.ToString();
        public static string GetLabelFor(BuiltInParameterGroup group) => group.ToString();
        public static string GetLabelForUnit(ForgeTypeId unit) => unit.TypeId;
    }

    public static class NamingUtils
    {
        /// <summary>Names may not hold the characters the host reserves.</summary>
        public static bool IsValidName(string name) => !string.IsNullOrEmpty(name) && name.IndexOfAny("{}[]|;<>?`~\\:".ToCharArray()) < 0;
    }
}
