using System.Windows.Media;

namespace Eltador.Materials.Listing
{
    /// <summary>
    /// One material in a material list: its id, name, type and preview color.
    /// </summary>
    public class MaterialEntry
    {
        public MaterialEntry(MaterialEntryId id)
        {
            Id = id;
        }

        public MaterialEntryId Id { get; }

        public string Name { get; set; }

        public EltadorMaterialType Type { get; set; }

        public Color Color { get; set; }
    }
}
