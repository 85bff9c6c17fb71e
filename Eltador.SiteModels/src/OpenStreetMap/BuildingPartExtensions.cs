/*
 * Copies a building part's color and material type into a new site-model material object, with one
 * method for walls and one for roofs; each call returns a fresh instance.
 */
using Eltador.SiteModels.DataTypes;

namespace Eltador.SiteModels.OpenStreetMap
{
  public static class BuildingPartExtensions
  {
    public static SiteModelWallMaterial GetWallMaterial(this BuildingPart buildingPart)
    {
      return new SiteModelWallMaterial
      {
        WallColor = buildingPart.WallColor,
        WallMaterialType = buildingPart.WallMaterialType
      };
    }

    public static SiteModelRoofMaterial GetRoofMaterial(this BuildingPart buildingPart)
    {
      return new SiteModelRoofMaterial
      {
        RoofColor = buildingPart.RoofColor,
        RoofMaterialType = buildingPart.RoofMaterialType
      };
    }
  }
}
