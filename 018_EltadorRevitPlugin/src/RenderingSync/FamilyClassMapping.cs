using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Element = Autodesk.Revit.DB.Element;
using FamilyClass = Eltador.Cad.ExportedWorld.FamilyClass;

namespace Eltador.Revit.Plugin.RenderingSync
{
    /// <summary>
    /// Maps a Revit category to the rendering class used by the exported world; anything not listed
    /// falls back to Generic.
    /// </summary>
    public static class FamilyClassMapping
    {
        /// <summary>
        /// Returns Generic for a null category as well as for any unmapped one, so callers never
        /// get an exception or a missing value.
        /// </summary>
        public static FamilyClass GetFromCategory(Category category)
        {
            if (category == null)
                return FamilyClass.Generic;
            // The category id is read through RevitMultiVersion so the same switch works across
            // Revit versions with different ElementId value types.
            switch ((BuiltInCategory)RevitMultiVersion.GetValue(category.Id))
            {
                case BuiltInCategory.OST_SpecialityEquipment:
                    return FamilyClass.SpecialityEquipment;
                case BuiltInCategory.OST_FurnitureSystems:
                    return FamilyClass.FurnitureSystems;
                case BuiltInCategory.OST_Casework:
                    return FamilyClass.Cabinets;
                case BuiltInCategory.OST_Doors:
                    return FamilyClass.Doors;
                case BuiltInCategory.OST_Walls:
                    return FamilyClass.Walls;
                case BuiltInCategory.OST_Ceilings:
                    return FamilyClass.Ceilings;
                case BuiltInCategory.OST_Windows:
                    return FamilyClass.Windows;
                case BuiltInCategory.OST_Stairs:
                    return FamilyClass.Stairs_Rails;
                // Raw negative values are matched where no named enum member is used; they are
                // compared as plain integers against the category id.
                case (BuiltInCategory)(-2000175):
                    return FamilyClass.Railings;
                case BuiltInCategory.OST_LightingFixtures:
                    return FamilyClass.LightingFixtures;
                case BuiltInCategory.OST_PlumbingFixtures:
                    return FamilyClass.PlumbingFixtures;
                case BuiltInCategory.OST_CurtainWallPanels:
                    return FamilyClass.CurtainWallPanels;
                case BuiltInCategory.OST_CurtainWallMullions:
                    return FamilyClass.CurtainWallMullions;
                case (BuiltInCategory)(-2000321):
                    return FamilyClass.CurtainSystems;
                case BuiltInCategory.OST_Columns:
                    return FamilyClass.Columns;
                case BuiltInCategory.OST_Planting:
                    return FamilyClass.Planting;
                // Mass, topography, site and one raw category all collapse into the single Site
                // class.
                case BuiltInCategory.OST_Mass:
                case BuiltInCategory.OST_Topography:
                case BuiltInCategory.OST_Site:
                case (BuiltInCategory)(-2000185):
                    return FamilyClass.Site;
                case BuiltInCategory.OST_Views:
                    return FamilyClass.Views;
                case BuiltInCategory.OST_Cameras:
                    return FamilyClass.Cameras;
                default:
                    return FamilyClass.Generic;
            }
        }
    }
}
