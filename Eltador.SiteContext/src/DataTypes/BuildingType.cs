using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <summary>
    /// An Enum with all possible building types we can parse from OSM data. Not all of these are being
    /// visualized or maybe not even properly recognized and parsed by the OSM data importer, but we
    /// should still have them as valid values here so we don't need to change anything on the Core
    /// when they are being recognized in the OSM data importer
    /// </summary>
    /// <remarks>
    /// When changing this list, be sure to also change the list in C++ to match it!!
    /// </remarks>
    [Serializable]
    public enum BuildingType
    {
        /// <summary>
        /// None is zero, the value of an unset field. Members are numbered by position in an
        /// alphabetical list, so inserting one shifts every later value and the C++ list must shift
        /// identically.
        /// </summary>
        None,

        /// <summary>
        /// A multi-family residential building ie. a large flat-complex with multiple houses and floors
        /// </summary>
        Apartments,

        /// <summary>
        /// Keep new names in place alphabetically only together with the C++ change; any numeric
        /// value stored before the insertion then reads as a different building.
        /// </summary>
        Bakehouse,
        Barn,
        Bridge,
        Bungalow,
        Bunker,
        Cabin,
        Carport,
        Cathedral,
        Chapel,
        Church,
        Civic,
        College,
        Commercial,
        Conservatory,
        Construction,
        Container,
        Cowshed,

        /// <summary>
        /// Defines a single-dwelling residential building, ie. a normal regular house
        /// </summary>
        Detached,

        Digester,
        Dormitory,
        Farm,
        FarmAuxiliary,
        FireStation,
        Garage,
        Garages,
        Gatehouse,
        Ger,
        Government,
        Grandstand,
        Greenhouse,
        Hangar,
        Hospital,
        Hotel,
        House,
        Houseboat,
        Hut,
        Industrial,
        Kindergarten,
        Kiosk,
        Military,
        Monastery,
        Mosque,
        Office,
        Parking,
        Pavilion,
        Presbytery,
        Public,
        Religious,
        Residential,
        Retail,
        RidingHall,
        Roof,
        Ruins,
        School,
        SemidetachedHouse,
        Service,
        Shed,
        Shrine,
        SlurryTank,
        SportsHall,
        Stable,
        Stadium,
        StaticCaravan,
        Sty,
        Supermarket,
        Synagogue,
        Temple,
        Tent,
        Terrace,
        Toilets,
        TrainStation,
        TransformerTower,
        Transportation,
        TreeHouse,
        University,
        Warehouse,
        WaterTower,
    }
}
