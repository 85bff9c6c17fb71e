/*
 * Declares two scene types: a decal element that creates its own empty decal registry when
 * initialized, and a plain record that ties an element id to a converted material and a position.
 */
namespace MaterialConversion
{
    using Autodesk.Revit.DB;

    public class DecalElement : DecalElementBase, IDecalSource, IDecalOwner
    {
        private DecalRegistry decals;

        public DecalElement()
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // This runs after the base setup and replaces any registry assigned earlier, so Decals
            // is null until Initialize runs and a registry set before it is lost.
            this.Decals = new DecalRegistry();
        }

        public DecalRegistry Decals
        {
            get { return this.decals; }
            set { this.decals = value; }
        }
    }

    public class PlacedMaterial
    {
        ElementId id;
        MaterialResult material;
        PositionData position;

        public PlacedMaterial()
        {
        }

        public ElementId Id { get => id; set => id = value; }
        public MaterialResult Material { get => material; set => material = value; }
        public PositionData Position { get => position; set => position = value; }
    }
}
