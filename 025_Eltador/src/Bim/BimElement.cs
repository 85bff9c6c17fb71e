using Eltador.WorldExport;

namespace Eltador.Bim
{
    /// <summary>
    /// A BIM element of the active view: its name and category, and the paths of the exported
    /// entities that make up its geometry.
    /// </summary>
    public class BimElement
    {
        public BimElementId Id { get; set; }

        public string Name { get; set; }

        public string CategoryName { get; set; }

        public EntityPath[] EntityPaths { get; set; }
    }
}
