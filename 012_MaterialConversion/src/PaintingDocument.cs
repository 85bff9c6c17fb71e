/*
 * Groups shared state: element data and material results in two dictionaries keyed by MaterialKey,
 * plus a decal registry.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    public class PaintingDocument
    {
        /// <summary>
        /// Nothing here creates the registry, so it stays null until it is assigned through Decals.
        /// </summary>
        private DecalRegistry decals;
        private readonly Dictionary<MaterialKey, ElementData> elements = new Dictionary<MaterialKey, ElementData>();
        private readonly Dictionary<MaterialKey, MaterialResult> materials = new Dictionary<MaterialKey, MaterialResult>();


        /// <summary>
        /// Callers get the live dictionary and edit entries in place. The dictionary reference
        /// itself never changes.
        /// </summary>
        public Dictionary<MaterialKey, ElementData> Elements
        {
            get { return elements; }
        }

        public Dictionary<MaterialKey, MaterialResult> Materials
        {
            get { return materials; }
        }

        public DecalRegistry Decals
        {
            get { return decals; }
            set { decals = value; }
        }
    }
}
