/*
 * Saves a material as JSON text in Revit extensible storage on the material's appearance asset
 * element, and loads it back. Read and Write both get the schema from EnsureSchemaExists. That
 * method keeps the Schema in a static field shared by every instance: it looks the schema up by
 * GUID, or builds one with a single string field. Read treats a missing element, a missing entity
 * or any exception as "nothing stored" and returns (null, false). After a successful deserialize,
 * it passes texture paths to the updater along with the document's path. Write replaces the stored
 * entity, which changes the document.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using Eltador.Cad.Materials;
using Eltador.FileSystem;

using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    public class MaterialStorage : IMaterialStorage
    {        
        /// <summary>
        /// Stored entities are found by this GUID. Changing it would leave existing stored content
        /// unreadable by Read.
        /// </summary>
        private static readonly Guid SchemaGuid = new Guid("8904525B-CCC2-4393-8940-F4ECBEA75520");
        /// <summary>
        /// This field is shared across all instances and filled on the first EnsureSchemaExists
        /// call.
        /// </summary>
        private static Schema _materialSchema;
        private readonly TexturePathUpdater _texturePathUpdater;
        private readonly ILogger _logger;
        private const string SchemaName = "EltadorMaterial";
        private const string ContentFieldName = "content";

        public MaterialStorage(
            TexturePathUpdater texturePathUpdater,
            ILogger logger)
        {
            _texturePathUpdater = texturePathUpdater;
            _logger = logger;
        }

        public MaterialWithPrecedence Read(Material material)
        {
            var revitDocument = material.Document;
            var appearanceAssetElement = revitDocument.GetElement(material.AppearanceAssetId);

            if (appearanceAssetElement == null)
            {
                return new MaterialWithPrecedence(null, false);
            }

            var materialSchema = EnsureSchemaExists();
            // When the element holds no data for this schema, GetEntity returns an entity whose
            // IsValid is false.
            var entity = appearanceAssetElement.GetEntity(materialSchema);

            if (!entity.IsValid())
            {
                return new MaterialWithPrecedence(null, false);
            }

            try
            {
                var materialWithPrecedence = RevitMaterialJsonSerializer.Deserialize(entity.Get<string>(ContentFieldName));
                // UpdateTexturePaths runs inside the try, so any exception it throws is logged and
                // turned into the same empty result.
                _texturePathUpdater.UpdateTexturePaths(materialWithPrecedence.Material, revitDocument.PathName);
                return materialWithPrecedence;
            }
            catch (Exception e)
            {
                // Returning an empty result instead of rethrowing lets MaterialSourceSelector fall
                // back to parsing the Revit schema data.
                _logger.LogException(e, $"Failed to deserialize material \"{material.Name}\". Parsing only schema instead.");
                return new MaterialWithPrecedence(null, false);
            }
        }

        public void Write(Material material, MaterialWithPrecedence materialWithPrecedence)
        {
            // Serializing happens before the element check, so it runs even when nothing ends up
            // being written.
            var serializedMaterial = RevitMaterialJsonSerializer.Serialize(materialWithPrecedence);
                        
            var appearanceAssetElement = material.Document.GetElement(material.AppearanceAssetId);

            if (appearanceAssetElement == null)
            {
                _logger.LogWarning($"Failed to write material {materialWithPrecedence.Material.Name}, because its corresponding AppearanceAssetElement is null");
                return;
            }

            var entity = CreateEntity(EnsureSchemaExists(), serializedMaterial);
            // SetEntity overwrites any entity already stored under the same schema on this
            // element.
            appearanceAssetElement.SetEntity(entity);
        }

        private static Schema EnsureSchemaExists()
        {
            if (_materialSchema != null)
            {
                return _materialSchema;
            }

            // Revit does not allow two schemas with the same GUID in a session. So a new schema is
            // built only when Lookup finds none already registered.
            _materialSchema = Schema.Lookup(SchemaGuid);

            if (_materialSchema == null)
            {
                var schemaBuilder = new SchemaBuilder(SchemaGuid);

                schemaBuilder.SetSchemaName(SchemaName);
                // This field name must match the ContentFieldName used by Get in Read and by Set
                // in CreateEntity.
                schemaBuilder.AddSimpleField(ContentFieldName, typeof(string));

                _materialSchema = schemaBuilder.Finish();
            }

            return _materialSchema;
        }

        private static Entity CreateEntity(Schema schema, string content)
        {
            var entity = new Entity(schema);
            entity.Set(ContentFieldName, content);
            return entity;
        }
    }
}
