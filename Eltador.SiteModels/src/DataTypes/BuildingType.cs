using System;

namespace Eltador.SiteModels.DataTypes
{
    /// <summary>
    /// Describes the type of a individual building.
    /// </summary>
    [Serializable]
    public enum BuildingType
    {
        /// <summary>
        /// An invalid building type, either a difference between OpenStreetMaps and
        /// the specification or there is an error in the processing pipeline.
        /// </summary>
        None,

        /// <summary>
        /// A building containing separate flats or apartments.
        /// </summary>
        Apartments,

        /// <summary>
        /// A building used to make bread and other baked products.
        /// </summary>
        Bakehouse,

        /// <summary>
        /// A building used for the storage of farming equipment and animal feed.
        /// </summary>
        Barn,

        /// <summary>
        /// A bridge.
        /// </summary>
        Bridge,

        /// <summary>
        /// A single-storey house.
        /// </summary>
        Bungalow,

        /// <summary>
        /// A fortified structure.
        /// </summary>
        Bunker,

        /// <summary>
        /// A house, usually made from wood.
        /// </summary>
        Cabin,

        /// <summary>
        /// A carport or shelter for vehicles.
        /// </summary>
        Carport,

        /// <summary>
        /// A building that functions as the seat of a bishop.
        /// </summary>
        Cathedral,

        /// <summary>
        /// A building for the performance of religious rites.
        /// </summary>
        Chapel,

        /// <summary>
        /// A building for the performance of religious rites.
        /// </summary>
        Church,

        /// <summary>
        /// A public civic building.
        /// </summary>
        Civic,

        /// <summary>
        /// An educational building.
        /// </summary>
        College,

        /// <summary>
        /// A commercial building, such as an office block.
        /// </summary>
        Commercial,

        /// <summary>
        /// A garden room with glass walls and a glass or polycarbonate roof.
        /// </summary>
        Conservatory,

        /// <summary>
        /// In the process of being built.
        /// </summary>
        Construction,

        /// <summary>
        /// A container or large vessel for containing materials.
        /// </summary>
        Container,

        /// <summary>
        /// A shed that provides shelter for cows.
        /// </summary>
        Cowshed,

        /// <summary>
        /// A single, free-standing house, with gardens on all four sides.
        /// </summary>
        Detached,

        /// <summary>
        /// The structure housing a sewage treatment bioreactor.
        /// </summary>
        Digester,

        /// <summary>
        /// A shared house for students.
        /// </summary>
        Dormitory,

        /// <summary>
        /// A farmhouse.
        /// </summary>
        Farm,

        /// <summary>
        /// Agricultural or forestry building designed for a specific purpose, such as grain storage.
        /// </summary>
        FarmAuxiliary,

        /// <summary>
        /// An essential facility for firefighters.
        /// </summary>
        FireStation,

        /// <summary>
        /// A junior garage or one that contains or is alone in the curtilage of a dwelling.
        /// </summary>
        Garage,

        /// <summary>
        /// A logical set of garages (e.g. row of garages, garages in several blocks inside a parking lot or similar).
        /// </summary>
        Garages,

        /// <summary>
        /// A small house at the entrance to a driveway.
        /// </summary>
        Gatehouse,

        /// <summary>
        /// A type of dwelling unit, also known as a yurt.
        /// </summary>
        Ger,

        /// <summary>
        /// A government building.
        /// </summary>
        Government,

        /// <summary>
        /// Uncovered sloping spectator stand for viewers at open-air sporting events on one side of the sports field.
        /// </summary>
        Grandstand,

        /// <summary>
        /// An unmanned structure used for growing plants in an area meant to exclude pests, and to help maintain
        /// a higher micro-climate temperature than the atmosphere.
        /// </summary>
        Greenhouse,

        /// <summary>
        /// A structure where aircraft are kept, either protected from the airfield environment, or to provide
        /// an indoor place to work on them.
        /// </summary>
        Hangar,

        /// <summary>
        /// A campus with buildings dedicated to providing medical services.
        /// </summary>
        Hospital,

        /// <summary>
        /// A place of temporary residence with convenient lodging, food, and auxiliary services.
        /// </summary>
        Hotel,

        /// <summary>
        /// (Or semidetached_house) Part of a two-family house.
        /// </summary>
        House,

        /// <summary>
        /// A boat, houseboat or museum boat kept moored for residential use.
        /// </summary>
        Houseboat,

        /// <summary>
        /// A simple, single-storey house.
        /// </summary>
        Hut,

        /// <summary>
        /// A building for light manufacturing and other industrial commercial activity.
        /// </summary>
        Industrial,

        /// <summary>
        /// A kindergarten or nursery school.
        /// </summary>
        Kindergarten,

        /// <summary>
        /// A small stall, often at the roadside, where food and drink are sold.
        /// </summary>
        Kiosk,

        /// <summary>
        /// A structure that is operated by the military.
        /// </summary>
        Military,

        /// <summary>
        /// A building that forms part of a monastery.
        /// </summary>
        Monastery,

        /// <summary>
        /// A building for the performance of islamic rites.
        /// </summary>
        Mosque,

        /// <summary>
        /// A commercial building housing professional services.
        /// </summary>
        Office,

        /// <summary>
        /// A parking garage, typically found in cities.
        /// </summary>
        Parking,

        /// <summary>
        /// A typically free-standing structure in a park designed for shade or ornamentation.
        /// </summary>
        Pavilion,

        /// <summary>
        /// A dwelling place for a priest or presbyter, usually associated with a particular church.
        /// </summary>
        Presbytery,

        /// <summary>
        /// Building open to general use or visitation, but may not be government owned.
        /// </summary>
        Public,

        /// <summary>
        /// Building for the performance of religious rites.
        /// </summary>
        Religious,

        /// <summary>
        /// Building primarily for residential usage.
        /// </summary>
        Residential,

        /// <summary>
        /// A retail building.
        /// </summary>
        Retail,

        /// <summary>
        /// Building designed and mainly used for riding (raising and training) of horses, and horse shows.
        /// </summary>
        RidingHall,

        /// <summary>
        /// A generic structure that covers one or more discrete higher order structures.
        /// </summary>
        Roof,

        /// <summary>
        /// A broken or dilapidated structure.
        /// </summary>
        Ruins,

        /// <summary>
        /// A facility for teaching primary and secondary education.
        /// </summary>
        School,

        /// <summary>
        /// One of two abutting houses that share a common wall.
        /// </summary>
        SemidetachedHouse,

        /// <summary>
        /// A public or semi-public building offering services.
        /// </summary>
        Service,

        /// <summary>
        /// A simple, walk-in type building of one storey.
        /// </summary>
        Shed,

        /// <summary>
        /// A building for the performance of a Shinto religious rite.
        /// </summary>
        Shrine,

        /// <summary>
        /// A tank for storing slurry.
        /// </summary>
        SlurryTank,

        /// <summary>
        /// A building for playing indoor sports.
        /// </summary>
        SportsHall,

        /// <summary>
        /// A building for housing horses, etc.
        /// </summary>
        Stable,

        /// <summary>
        /// An open-air building consisting of tiered terraces for standing or sitting where events are held.
        /// </summary>
        Stadium,

        /// <summary>
        /// A structure on wheels for recreational use, usually towed to a caravan site.
        /// </summary>
        StaticCaravan,

        /// <summary>
        /// A building for keeping pigs.
        /// </summary>
        Sty,

        /// <summary>
        /// A large shop mainly selling food and other daily necessities.
        /// </summary>
        Supermarket,

        /// <summary>
        /// A building for practicing the Jewish faith.
        /// </summary>
        Synagogue,

        /// <summary>
        /// A building for performing non-Christian religious rites.
        /// </summary>
        Temple,

        /// <summary>
        /// A short-lived structure made of cloth and/or poles.
        /// </summary>
        Tent,

        /// <summary>
        /// A row of houses that share party walls.
        /// </summary>
        Terrace,

        /// <summary>
        /// A building containing public toilets.
        /// </summary>
        Toilets,

        /// <summary>
        /// A structure designed to receive or allow trains to halt.
        /// </summary>
        TrainStation,

        /// <summary>
        /// A thick cylinder with a flat roof used to house electrical switching gear and other equipment.
        /// </summary>
        TransformerTower,

        /// <summary>
        /// A building related to the operation of public transport.
        /// </summary>
        Transportation,

        /// <summary>
        /// A building in which one may relax out of doors.
        /// </summary>
        TreeHouse,

        /// <summary>
        /// Buildings that are part of a college or university.
        /// </summary>
        University,

        /// <summary>
        /// A warehouse for storage of items.
        /// </summary>
        Warehouse,

        /// <summary>
        /// A water tower.
        /// </summary>
        WaterTower
    }
}
