/*
 * Builds three data stores, one each for views, visual setting presets and collaboration issues,
 * and exposes them through the embedded data store interface. Each store is resolved from the
 * Unity container as an ExtensibleStoragePageCache, and its own schema definition is injected in
 * place of whatever the container would otherwise supply for SchemaDefinition. The schemas are
 * field initializers, so they are already set when the constructor runs its three Resolve calls.
 */
using System;
using Unity;
using Unity.Resolution;

namespace MaterialConversion
{
    public class StorageModule : IEmbeddedDataStore
    {
        private readonly IDataStore _eltadorViews;
        private readonly IDataStore _visualSettingPresets;
        private readonly IDataStore _collaborationIssues;

        /// <summary>
        /// Each schema pairs an identifying GUID and stored names with the localized transaction
        /// names used when saving or deleting. Guid.Parse throws during construction if the
        /// resource text is not a valid GUID.
        /// </summary>
        private readonly SchemaDefinition _viewsSchema = new SchemaDefinition
        {
            SchemaGuid = Guid.Parse(StringResources.ReadString(1194)),
            SchemaName = StringResources.ReadString(1267),
            DictFieldName = StringResources.ReadString(1334),
            StorageName = StringResources.ReadString(1397),
            TransactionStoreName = Eltador.Localization.Revit.Commands_SaveViews_Name,
            TransactionDeleteName = Eltador.Localization.Revit.Commands_DeleteViews_Name
        };

        private readonly SchemaDefinition _presetsSchema = new SchemaDefinition
        {
            SchemaGuid = Guid.Parse(StringResources.ReadString(1454)),
            SchemaName = StringResources.ReadString(1527),
            DictFieldName = StringResources.ReadString(1586),
            StorageName = StringResources.ReadString(1641),
            TransactionStoreName = Eltador.Localization.Revit.Commands_SavePresets_Name,
            TransactionDeleteName = Eltador.Localization.Revit.Commands_DeletePresets_Name
        };

        private readonly SchemaDefinition _issuesSchema = new SchemaDefinition
        {
            SchemaGuid = Guid.Parse(StringResources.ReadString(1690)),
            SchemaName = StringResources.ReadString(1763),
            DictFieldName = StringResources.ReadString(1840),
            StorageName = StringResources.ReadString(1913),
            TransactionStoreName = Eltador.Localization.Revit.Commands_SaveCollaborationIssues_Name,
            TransactionDeleteName = Eltador.Localization.Revit.Commands_DeleteCollaborationIssues_Name
        };

        public StorageModule(IUnityContainer unityContainer)
        {
            // The DependencyOverride applies only to this Resolve call, so each cache gets its own
            // schema rather than a shared registered one.
            _eltadorViews = unityContainer.Resolve<ExtensibleStoragePageCache>(new DependencyOverride<SchemaDefinition>(_viewsSchema));
            _visualSettingPresets = unityContainer.Resolve<ExtensibleStoragePageCache>(new DependencyOverride<SchemaDefinition>(_presetsSchema));
            _collaborationIssues = unityContainer.Resolve<ExtensibleStoragePageCache>(new DependencyOverride<SchemaDefinition>(_issuesSchema));
        }

        /// <summary>
        /// The backing fields are readonly, so each property returns the same store for the
        /// module's lifetime.
        /// </summary>
        public IDataStore EltadorViews => _eltadorViews;
        public IDataStore VisualSettingPresets => _visualSettingPresets;
        public IDataStore CollaborationIssues => _collaborationIssues;
    }
}
