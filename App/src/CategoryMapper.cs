/*
 * Converts a Revit category into the exporter's ExportCategory. It reads the category's element id
 * as a BuiltInCategory and matches it against a fixed set of cases. A null category, or any id the
 * switch doesn't list, gives ExportCategory.None.
 */
using Autodesk.Revit.DB;

namespace App
{
    public static class CategoryMapper
    {
        public static ExportCategory ToExportCategory(Category category)
        {
            // Null is checked before category.Id is read, since reading Id through a null
            // reference would throw.
            if (category == null)
                return ExportCategory.None;

            // Built-in categories carry ids equal to their BuiltInCategory values, so the integer
            // id casts straight across. Ids of other categories reach no case and fall through to
            // default.
            BuiltInCategory builtInCategory = (BuiltInCategory) category.Id.IntegerValue;
            switch (builtInCategory)
            {
                case BuiltInCategory.OST_Cameras:
                    return ExportCategory.Camera;
                case BuiltInCategory.OST_Views:
                    return ExportCategory.View;
                case BuiltInCategory.OST_CurtainWallMullions:
                    return ExportCategory.CurtainMullion;
                case BuiltInCategory.OST_Doors:
                    return ExportCategory.Door;
                case BuiltInCategory.OST_Windows:
                    return ExportCategory.Window;
                case BuiltInCategory.OST_CurtainWallPanels:
                    return ExportCategory.CurtainPanel;
                case BuiltInCategory.OST_PlumbingFixtures:
                    return ExportCategory.PlumbingFixture;
                case BuiltInCategory.OST_LightingFixtures:
                    return ExportCategory.LightingFixture;
                case BuiltInCategory.OST_Casework:
                    return ExportCategory.Casework;
                case BuiltInCategory.OST_FurnitureSystems:
                    return ExportCategory.FurnitureSystem;
                case BuiltInCategory.OST_SpecialityEquipment:
                    return ExportCategory.SpecialtyEquipment;
                case BuiltInCategory.OST_Columns:
                    return ExportCategory.Column;
                case BuiltInCategory.OST_Planting:
                    return ExportCategory.Plant;
                case BuiltInCategory.OST_Walls:
                    return ExportCategory.Wall;
                case BuiltInCategory.OST_Ceilings:
                    return ExportCategory.Ceiling;
                // The switch matches on numeric value, so these two cases behave exactly like the
                // named members above.
                case (BuiltInCategory) (-2000175):
                    return ExportCategory.Railing;
                case (BuiltInCategory) (-2000321):
                    return ExportCategory.CurtainSystem;
                case BuiltInCategory.OST_Stairs:
                    return ExportCategory.Stairs;
                // Any category without a case, user-defined ones included, returns None, the same
                // as a null category.
                default:
                    return ExportCategory.None;
            }
        }
    }
}
