namespace Eltador.Materials.Listing
{
    public enum MaterialEntryChangeAction
    {
        /// <summary>
        /// New material has been added to the list
        /// </summary>
        Added,

        /// <summary>
        /// The material has been edited and replaced with a new material
        /// </summary>
        Replaced,

        /// <summary>
        /// The icon render has been done and material has been replaced with same material + replaced icon
        /// </summary>
        ReplacedIcon,

        /// <summary>
        /// The material has been selected
        /// </summary>
        Selected,

        /// <summary>
        /// Material removed from material list
        /// </summary>
        Removed
    }
}
