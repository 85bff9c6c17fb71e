/*
 * Issues ExportIds for the content of one component definition and prefixes every id with the
 * definition number, so ids from different definitions stay distinct. It also records each
 * material it hands an id to.
 */
using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupExportIdGeneratorForExternalDocument : ISketchupExportIdGenerator
    {
        private readonly int _definitionId;

        /// <summary>
        /// Keyed by the issued id. The first material seen for a name is kept, and later ones with
        /// the same name are ignored.
        /// </summary>
        public Dictionary<ExportId, IMaterial> RequestedMaterials { get; } = new Dictionary<ExportId, IMaterial>();


        public SketchupExportIdGeneratorForExternalDocument (int definitionId)
        {
            this._definitionId = definitionId;
        }
        
        public ExportId Export (EntityId? id)
        {
            // A missing entity id yields ExportId.Empty.
            if (!id.HasValue)
                return ExportId.Empty;

            return new ExportId (new Id (id.Value, _definitionId));
        }

        public ExportId Export (IMaterial material)
        {
            if (material == null)
                return ExportId.UseParentMaterial;

            // Materials are identified by name rather than by entity id, so two materials with the
            // same name in one definition get the same id.
            var id = new ExportId (new MaterialId (material.Name, _definitionId));
            if(!RequestedMaterials.ContainsKey (id))
                RequestedMaterials[id] = material;
            return id;
        }

        public ExportId Export (ITexture texture)
        {
            // A texture resolves to its parent material's id. When the parent is absent or not an
            // IMaterial, the result is UseParentMaterial.
            return Export (texture?.Parent as IMaterial);
        }


        public struct Id
        {
            private readonly EntityId _originalId;
            private readonly int _definitionId;

            public Id (EntityId originalId, int definitionId)
            {
                this._originalId = originalId;
                this._definitionId = definitionId;
            }


            /// <summary>
            /// Text form is the definition followed by the original id; for example, definition 7
            /// gives "7/" followed by the entity id's text.
            /// </summary>
            public override string ToString() => $"{_definitionId}/{_originalId}";
        }

        private struct MaterialId
        {
            private readonly string _name;
            private readonly int _definitionId;


            public MaterialId (string name, int definitionId)
            {
                this._name = name;
                this._definitionId = definitionId;
            }


            /// <summary>
            /// For definition 7 and material "Brick", this gives "7/Brick".
            /// </summary>
            public override string ToString() => $"{_definitionId}/{_name}";
        }
    }
}
