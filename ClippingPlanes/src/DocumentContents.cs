/*
 * Bundles a Rhino document reference with five ObjectTable2 containers, one each for objects,
 * instance definitions, lights, materials and layers. The tables are created with the instance and
 * exposed through getters only, so callers fill and read them but cannot swap them; the document
 * is the only settable member and starts out null.
 */
using Rhino;
using Rhino.DocObjects;

namespace ClippingPlanes
{
    public class DocumentContents
    {
        private RhinoDoc document;

        /// <summary>
        /// Each table is readonly and built at construction, so every read of its property returns
        /// the same instance for the object's life.
        /// </summary>
        private readonly ObjectTable2<RhinoObject> objects
            = new ObjectTable2<RhinoObject>();

        private readonly ObjectTable2<InstanceDefinition> definitions
            = new ObjectTable2<InstanceDefinition>();

        private readonly ObjectTable2<LightObject> lights
            = new ObjectTable2<LightObject>();

        private readonly ObjectTable2<Material> materials
            = new ObjectTable2<Material>();

        private readonly ObjectTable2<Layer> layers
            = new ObjectTable2<Layer>();

        public ObjectTable2<RhinoObject> Objects
        {
            get
            {
                return objects;
            }
        }

        public ObjectTable2<InstanceDefinition> Definitions
        {
            get
            {
                return definitions;
            }
        }

        public ObjectTable2<LightObject> Lights
        {
            get
            {
                return lights;
            }
        }

        public ObjectTable2<Material> Materials
        {
            get
            {
                return materials;
            }
        }

        public ObjectTable2<Layer> Layers
        {
            get
            {
                return layers;
            }
        }

        public RhinoDoc Document
        {
            get
            {
                return document;
            }

            // Assigns without checks; pointing at another document leaves the five tables'
            // contents as they were.
            set
            {
                document = value;
            }
        }
    }
}
