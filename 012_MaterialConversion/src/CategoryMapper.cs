/*
 * Sorts a Revit Category into a CategoryGroup by matching the integer value of its element id
 * against a fixed set of ids. A null category, or any id not in that set, yields
 * CategoryGroup.None, so callers always get a value back.
 */
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    /// <summary>
    ///     Helper class that maps built in categories to the group they belong to.
    /// </summary>
    public static class CategoryMapper
    {
        /// <summary>
        /// Each listed id maps to exactly one group. The lookup uses only the numeric id, so the
        /// category's name or other properties never affect the result.
        /// </summary>
        public static CategoryGroup GetCategoryGroup(Category category)
        {
            // Null is handled before the id is read, which would otherwise throw on category.Id.
            if (category == null)
            {
                return CategoryGroup.None;
            }

            switch (category.Id.IntegerValue)
            {
                case -2000500:
                    return CategoryGroup.Camera;
                case -2000279:
                    return CategoryGroup.View;
                case -2000171:
                    return CategoryGroup.CurtainWallMullion;
                case -2000023:
                    return CategoryGroup.Door;
                case -2000014:
                    return CategoryGroup.Window;
                case -2000170:
                    return CategoryGroup.CurtainWallPanel;
                case -2001160:
                    return CategoryGroup.PlumbingFixture;
                case -2001120:
                    return CategoryGroup.LightingFixture;
                case -2001000:
                    return CategoryGroup.Casework;
                case -2001100:
                    return CategoryGroup.FurnitureSystem;
                case -2001350:
                    return CategoryGroup.SpecialtyEquipment;
                case -2000100:
                    return CategoryGroup.Column;
                case -2001360:
                    return CategoryGroup.Planting;
                case -2000011:
                    return CategoryGroup.Wall;
                case -2000038:
                    return CategoryGroup.Ceiling;
                case -2000175:
                    return CategoryGroup.Railing;
                case -2000321:
                    return CategoryGroup.Site;
                case -2000120:
                    return CategoryGroup.Stairs;
            }

            // Reached for every id the switch does not list; callers have to treat None as "no
            // group" rather than as an error.
            return CategoryGroup.None;
        }
    }
}
