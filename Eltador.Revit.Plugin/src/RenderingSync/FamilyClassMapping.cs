/*
 * Maps a Revit category to the exported-world FamilyClass used by the rendering sync by switching
 * on the numeric value of the category's id. Several categories share one class, and a null or
 * unlisted category gives UNDEFINED.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Element = Autodesk.Revit.DB.Element;
using FamilyClass = Eltador.Cad.ExportedWorld.FamilyClass;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public static class FamilyClassMapping
    {
        public static FamilyClass GetFromCategory(Category category)
        {
            // A null category returns UNDEFINED before category.Id is read, so callers need no
            // null check of their own.
            if (category == null)
                return FamilyClass.UNDEFINED;
            // The id's numeric value is cast to BuiltInCategory, so any value that matches none of
            // the cases below, including one with no BuiltInCategory member, ends in default.
            switch ((BuiltInCategory)RevitMultiVersion.GetValue(category.Id))
            {
                case BuiltInCategory.OST_SpecialityEquipment:
                    return FamilyClass.SPECIALTY_EQUIPMENT;
                case BuiltInCategory.OST_FurnitureSystems:
                    return FamilyClass.FURNITURE_SYSTEMS;
                case BuiltInCategory.OST_Casework:
                    return FamilyClass.CASEWORK;
                case BuiltInCategory.OST_Doors:
                    return FamilyClass.DOOR;
                case BuiltInCategory.OST_Walls:
                    return FamilyClass.WALL;
                case BuiltInCategory.OST_Ceilings:
                    return FamilyClass.CEILING;
                case BuiltInCategory.OST_Windows:
                    return FamilyClass.WINDOW;
                case BuiltInCategory.OST_Stairs:
                    return FamilyClass.STAIRS;
                // Some cases are raw negative integers cast to BuiltInCategory rather than named
                // members; they are matched by value just like the named cases.
                case (BuiltInCategory)(-2000175):
                    return FamilyClass.RAILINGS;
                case BuiltInCategory.OST_LightingFixtures:
                    return FamilyClass.LIGHTING_FIXTURES;
                case BuiltInCategory.OST_PlumbingFixtures:
                    return FamilyClass.PLUMBING_FIXTURES;
                case BuiltInCategory.OST_CurtainWallPanels:
                    return FamilyClass.CURTAIN_PANELS;
                case BuiltInCategory.OST_CurtainWallMullions:
                    return FamilyClass.CURTAIN_WALL_MULLION;
                case (BuiltInCategory)(-2000321):
                    return FamilyClass.CURTAIN_WALL_GRIDS;
                case BuiltInCategory.OST_Columns:
                    return FamilyClass.COLUMNS;
                case BuiltInCategory.OST_Planting:
                    return FamilyClass.PLANTING;
                // Four categories map to SITE, so the mapping cannot be reversed: a SITE result
                // does not tell mass, topography or site apart.
                case BuiltInCategory.OST_Mass:
                case BuiltInCategory.OST_Topography:
                case BuiltInCategory.OST_Site:
                case (BuiltInCategory)(-2000185):
                    return FamilyClass.SITE;
                case BuiltInCategory.OST_Views:
                    return FamilyClass.VIEW;
                case BuiltInCategory.OST_Cameras:
                    return FamilyClass.CAMERA;
                // UNDEFINED therefore means either a missing category or one this mapping does not
                // handle, and callers cannot tell the two apart.
                default:
                    return FamilyClass.UNDEFINED;
            }
        }
    }
}
