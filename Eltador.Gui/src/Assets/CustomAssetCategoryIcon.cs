using System;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// Defines icons used to visually represent a collection of asset snapshots.
    /// </summary>
    [Serializable]
    public enum CustomAssetCategoryIcon
    {
        /// <summary>
        /// No icon.
        /// </summary>
        None,

        /// <summary>
        /// A vegetation icon.
        /// </summary>
        Vegetation,

        /// <summary>
        /// A pine tree icon.
        /// </summary>
        PineTree,

        /// <summary>
        /// A bush icon.
        /// </summary>
        Bush,

        /// <summary>
        /// A flower icon.
        /// </summary>
        Flower,

        /// <summary>
        /// A table icon.
        /// </summary>
        Table,

        /// <summary>
        /// A cupboard icon.
        /// </summary>
        Cupboard,

        /// <summary>
        /// A furniture icon.
        /// </summary>
        Furniture,

        /// <summary>
        /// A task chair icon.
        /// </summary>
        TaskChair,

        /// <summary>
        /// A sofa icon.
        /// </summary>
        Sofa,

        /// <summary>
        /// An accessories icon.
        /// </summary>
        Accessories,

        /// <summary>
        /// An indoor plants icon.
        /// </summary>
        IndoorPlants,

        /// <summary>
        /// A lights icon.
        /// </summary>
        Lights,

        /// <summary>
        /// A food icon.
        /// </summary>
        Food,

        /// <summary>
        /// An animals icon.
        /// </summary>
        Animals,

        /// <summary>
        /// A people icon.
        /// </summary>
        People,

        /// <summary>
        /// A building icon.
        /// </summary>
        Building,

        /// <summary>
        /// A vehicles icon.
        /// </summary>
        Vehicles,

        /// <summary>
        /// A water icon.
        /// </summary>
        Water,

        /// <summary>
        /// A shopping icon.
        /// </summary>
        Shopping,

        /// <summary>
        /// An electronics icon.
        /// </summary>
        Electronics,

        /// <summary>
        /// A healthcare icon.
        /// </summary>
        Healthcare,

        /// <summary>
        /// A fitness icon.
        /// </summary>
        Fitness,

        /// <summary>
        /// A construction icon.
        /// </summary>
        Construction,

        /// <summary>
        /// A street props icon.
        /// </summary>
        StreetProps,
    }
}
