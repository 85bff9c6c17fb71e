namespace Eltador.Sollavex.Plugin.Models
{
    public enum LayerType
    {
        /// <summary>
        /// Values start at 1, so a zero value is not a valid layer type.
        /// </summary>
        LayerDesign = 1, // Layer belongs to a design file
        LayerSheet = 2, // Layer belongs to a sheet layer
        GuestLayerDesign = 3 // Layer belongs to a design file which is referenced by sheet layer
    }
}
