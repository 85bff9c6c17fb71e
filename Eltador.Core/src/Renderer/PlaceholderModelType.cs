namespace Eltador.Renderer
{
    public enum PlaceholderModelType
    {
        /// <summary>
        /// Represents a group of objects of the same (selectable) asset on the map that may be lazily instantiated
        /// to individual objects based on the selection and/or zoom level of the map.
        /// </summary>
        Selectable,

        /// <summary>
        /// Represents a group of objects that exist side-by-side with the selectable objects but never interact with them.
        /// This is useful for e.g. obstructing assets that should stay visible.
        /// </summary>
        Unselectable
    }
}
