using Eltador.WorldExport;

namespace Eltador.Bim
{
    /// <summary>
    /// A BIM element of the active view: its name and category, and the paths of the exported
    /// entities that make up its geometry.
    /// </summary>
    public class BimElement
    {
        /// <summary>
        /// Stands for "no BIM element" (an instance that belongs to none): its id wraps an object of
        /// its own, so it equals no host element's id and differs from default(BimElementId).
        /// </summary>
        public static BimElement Empty { get; } = new BimElement
        {
            Id = new BimElementId(new object()),
            Name = string.Empty,
            CategoryName = string.Empty,
            EntityPaths = System.Array.Empty<EntityPath>()
        };

        public BimElementId Id { get; set; }

        public string Name { get; set; }

        public string CategoryName { get; set; }

        public EntityPath[] EntityPaths { get; set; }
    }
}
