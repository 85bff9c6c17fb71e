namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Specifies how objects with identical color should be grouped in Sollavex' color filters.
    /// </summary>
    public enum ColorFilterType
    {
        /// <summary>
        /// Objects are not checked for their color at all during object filtering but will always be considered.
        /// </summary>
        None = 1,

        /// <summary>
        /// Objects are checked for their object color.
        /// </summary>
        ObjectColor = 2,

        /// <summary>
        /// Objects are checked for one of their custom colors.
        /// </summary>
        CustomColor = 3
    }
}
