/*
 * Builds eight record stores for project documents, one per kind of embedded plugin data, all
 * sharing the RevitEmbeddedDataObjects implementation. Each kind has a static pair of schema
 * descriptors: a scoped one with a Guid, schema name and storage name, and a legacy one that adds
 * the name of its dictionary field. The constructor resolves RevitEmbeddedDataObjects from the
 * container once per kind. Each resolution passes a DependencyOverride that wraps that kind's two
 * storage accessors and a localized transaction name. The schemas are static and read-only, and
 * the stores are set only in the constructor, so the object holds no changing state.
 */
using System;
using Eltador.Bootstrapping;
using Eltador.Cad.EmbeddedData;
using Eltador.Localization;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    /// <summary>
    /// Registers each kind of embedded record with both its newer per-record format and its legacy
    /// shared-map format.
    /// </summary>
    public class RevitEmbeddedData : ICadEmbeddedData
    {
        /// <summary>
        /// Schema Guids and names are stored in project documents; changing them orphans data
        /// already saved. Each Guid must be unique across all schemas here.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema EltadorViewsSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("F38CBD3B-0B0D-48A3-B9D9-CE1FBC569851"),
            SchemaName = "EltadorEmbeddedEltadorViewsSchemaScoped",
            StorageName = "Eltador.EmbeddedEltadorViews.Scoped",
        };
        /// <summary>
        /// Legacy schemas stay defined so records in older documents can still be read, changed and
        /// deleted.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacyEltadorViewsSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("9047E550-F89C-4FA0-B2CE-C30BE82A0576"),
            SchemaName = "EltadorEmbeddedEltadorViewsSchema",
            DictFieldName = "EltadorEmbeddedEltadorViewsDict",
            StorageName = "Eltador.EmbeddedEltadorViews",
        };
        /// <summary>
        /// The stored names for the preset store say Settings, not VisualSettingPresets. Search for
        /// "EmbeddedSettings" when looking for this data in a document.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema VisualSettingPresetsSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("2C0631A4-CA32-4362-9809-CCCA989F9CF2"),
            SchemaName = "EltadorEmbeddedSettingsSchemaScoped",
            StorageName = "Eltador.EmbeddedSettings.Scoped",
        };
        /// <summary>
        /// The legacy names match the scoped ones without the Scoped suffix, and DictFieldName adds
        /// the field that holds the shared map. The storage name follows the same pattern with
        /// ".Scoped" dropped.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacyVisualSettingPresetsSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("4853E9ED-AA4E-43EF-8373-A606789981C5"),
            SchemaName = "EltadorEmbeddedSettingsSchema",
            DictFieldName = "EltadorEmbeddedSettingsDict",
            StorageName = "Eltador.EmbeddedSettings",
        };
        /// <summary>
        /// The stored names use CollaborationData while the property is named CollaborationIssues.
        /// Persisted names and C# names are independent, so renaming the property never touches
        /// saved data.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema CollaborationIssuesSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("AF71BC50-0E07-4356-8E9F-B763942B5DA8"),
            SchemaName = "EltadorEmbeddedCollaborationDataSchemaScoped",
            StorageName = "Eltador.EmbeddedCollaborationData.Scoped",
        };
        /// <summary>
        /// This is the legacy counterpart of CollaborationIssuesSchema and follows the same suffix
        /// pattern. Its own Guid keeps it a distinct schema from the scoped one.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacyCollaborationIssuesSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("F035F8CD-0CC1-413B-8F0F-FB80E15B0F82"),
            SchemaName = "EltadorEmbeddedCollaborationDataSchema",
            DictFieldName = "EltadorEmbeddedCollaborationDataDict",
            StorageName = "Eltador.EmbeddedCollaborationData",
        };
        /// <summary>
        /// The stored names here say SiteModelConfiguration, while the property says
        /// SiteContextConfiguration. The stored names must be matched as written when tracing this
        /// data in a document.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema SiteContextConfigurationSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("F7B51ED0-6744-4A1B-8ACA-3070503F508C"),
            SchemaName = "EltadorEmbeddedSiteModelConfigurationSchemaScoped",
            StorageName = "Eltador.EmbeddedSiteModelConfigurationData.Scoped",
        };
        /// <summary>
        /// This is the legacy shared-map schema for site configuration. Its DictFieldName pairs
        /// with the SchemaName above it in the same object.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacySiteContextConfigurationSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("BEEB8BC8-F4EA-446F-8E5D-5E246998A8E6"),
            SchemaName = "EltadorEmbeddedSiteModelConfigurationSchema",
            DictFieldName = "EltadorEmbeddedSiteModelConfigurationDict",
            StorageName = "Eltador.EmbeddedSiteModelConfigurationData",
        };
        /// <summary>
        /// The storage names here end in "DataData" for both the scoped and the legacy form. These
        /// strings are matched as they stand, so they must be copied exactly when new schemas are
        /// derived from them.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema SiteContextDataSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("9B643C33-7374-459B-B2D3-ADBD2BE5E07D"),
            SchemaName = "EltadorEmbeddedSiteModelDataSchemaScoped",
            StorageName = "Eltador.EmbeddedSiteModelDataData.Scoped",
        };
        /// <summary>
        /// This is the legacy counterpart of SiteContextDataSchema. Its storage name is the scoped
        /// one with ".Scoped" removed, which is the pattern every pair in this class follows.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacySiteContextDataSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("F3CC062C-C61F-46CA-BA50-892963DEA27F"),
            SchemaName = "EltadorEmbeddedSiteModelDataSchema",
            DictFieldName = "EltadorEmbeddedSiteModelDataDict",
            StorageName = "Eltador.EmbeddedSiteModelDataData",
        };
        /// <summary>
        /// In the building performance pair, the schema names drop "Data" but the storage names
        /// keep it. Each of the three strings must be read on its own, not derived from the others.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema BuildingPerformanceSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("3E8FD166-11A0-4982-9CD4-EBBCAF0068D5"),
            SchemaName = "EltadorEmbeddedBuildingPerformanceSchemaScoped",
            StorageName = "Eltador.EmbeddedBuildingPerformanceData.Scoped",
        };
        /// <summary>
        /// This is the legacy schema for building performance records. It keeps the shared
        /// dictionary field layout that older documents were written with.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacyBuildingPerformanceSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("FEF5FD0B-24CD-4231-ADF1-9CB1D4CEE324"),
            SchemaName = "EltadorEmbeddedBuildingPerformanceSchema",
            DictFieldName = "EltadorEmbeddedBuildingPerformanceDict",
            StorageName = "Eltador.EmbeddedBuildingPerformanceData",
        };
        /// <summary>
        /// This is the scoped schema for room detection records. It follows the same naming pattern
        /// as the building performance and light preset schemas.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema RoomDetectionSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("313AB2F5-A343-43BD-B91B-8FA3E6883F79"),
            SchemaName = "EltadorEmbeddedRoomDetectionSchemaScoped",
            StorageName = "Eltador.EmbeddedRoomDetectionData.Scoped",
        };
        /// <summary>
        /// This is the legacy room detection schema, kept beside the scoped one so both formats
        /// stay reachable.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacyRoomDetectionSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("FD9EE621-8502-4B1D-BD9E-EBFD6F92D0C2"),
            SchemaName = "EltadorEmbeddedRoomDetectionSchema",
            DictFieldName = "EltadorEmbeddedRoomDetectionDict",
            StorageName = "Eltador.EmbeddedRoomDetectionData",
        };
        /// <summary>
        /// This is the scoped schema for light presets. Its names follow the "...LightPresets"
        /// pattern, unlike the visual setting presets, whose names say Settings.
        /// </summary>
        private static readonly EmbeddedDataObjectSchema LightPresetsSchema = new EmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("927D2ED2-4781-44EF-83F1-AB2180BBCD6E"),
            SchemaName = "EltadorEmbeddedLightPresetsSchemaScoped",
            StorageName = "Eltador.EmbeddedLightPresetsData.Scoped",
        };
        /// <summary>
        /// This is the legacy schema for light presets. It completes the eighth pair; the
        /// constructor uses each pair here once.
        /// </summary>
        private static readonly LegacyEmbeddedDataObjectSchema LegacyLightPresetsSchema = new LegacyEmbeddedDataObjectSchema
        {
            SchemaGuid = new Guid("E2AFDD65-0DC7-451B-9154-BB4837BFDD3B"),
            SchemaName = "EltadorEmbeddedLightPresetsSchema",
            DictFieldName = "EltadorEmbeddedLightPresetsDict",
            StorageName = "Eltador.EmbeddedLightPresetsData",
        };
        
        /// <summary>
        /// Each property is a separate record store with its own schemas and transaction name.
        /// </summary>
        public ICadEmbeddedDataObjects EltadorViews { get; }
        /// <summary>
        /// This store is resolved with the EditPresets transaction name, not one named after visual
        /// settings.
        /// </summary>
        public ICadEmbeddedDataObjects VisualSettingPresets { get; }
        public ICadEmbeddedDataObjects CollaborationIssues { get; }
        /// <summary>
        /// Like the other stores, this property is get-only. The reference set in the constructor
        /// cannot be replaced afterwards.
        /// </summary>
        public ICadEmbeddedDataObjects SiteContextConfiguration { get; }
        public ICadEmbeddedDataObjects SiteContextData { get; }
        public ICadEmbeddedDataObjects BuildingPerformance { get; }
        public ICadEmbeddedDataObjects RoomDetection { get; }
        public ICadEmbeddedDataObjects LightPresets { get; }

        /// <summary>
        /// The container must be able to build RevitEmbeddedDataObjects with an
        /// EmbeddedDataObjectConfiguration supplied through the override. If any of the eight
        /// Resolve calls throws, the exception leaves the constructor and no instance is produced.
        /// None of the eight stores depends on another, so their order has no effect.
        /// </summary>
        public RevitEmbeddedData(IServiceProvider container)
        {
            // Every kind is resolved from the container with its own configuration override, so
            // all eight share one implementation that differs only in schema and transaction name.
            EltadorViews = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(EltadorViewsSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacyEltadorViewsSchema),
                        TransactionName = Localization.Revit.Commands_EditViews_Name,
                    })
            );
            
            // This block pairs VisualSettingPresetsSchema with LegacyVisualSettingPresetsSchema.
            // Mixing schemas from two different pairs would point one store at another kind's
            // data.
            VisualSettingPresets = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(VisualSettingPresetsSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacyVisualSettingPresetsSchema),
                        TransactionName = Localization.Revit.Commands_EditPresets_Name,
                    })
            );
            
            // The collaboration issues store takes its transaction name from
            // Commands_EditCollaborationIssues_Name, which follows the property name rather than
            // the stored schema names.
            CollaborationIssues = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(CollaborationIssuesSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacyCollaborationIssuesSchema),
                        TransactionName = Localization.Revit.Commands_EditCollaborationIssues_Name,
                    })
            );
            
            // This block uses the plural resource Commands_EditSiteContextConfigurations_Name,
            // which differs from the singular property name.
            SiteContextConfiguration = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(SiteContextConfigurationSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacySiteContextConfigurationSchema),
                        TransactionName = Localization.Revit.Commands_EditSiteContextConfigurations_Name,
                    })
            );
            
            // The site data store is built like the others, but with its own schema pair and the
            // Commands_EditSiteContextData_Name resource.
            SiteContextData = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(SiteContextDataSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacySiteContextDataSchema),
                        TransactionName = Localization.Revit.Commands_EditSiteContextData_Name,
                    })
            );
            
            // The building performance store gets a new configuration object here, so no two
            // stores share an accessor instance.
            BuildingPerformance = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(BuildingPerformanceSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacyBuildingPerformanceSchema),
                        TransactionName = Localization.Revit.Commands_EditBuildingPerformance_Name,
                    })
            );

            // The room detection store pairs RoomDetectionSchema with LegacyRoomDetectionSchema
            // and uses the Commands_EditRoomDetection_Name resource.
            RoomDetection = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(RoomDetectionSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacyRoomDetectionSchema),
                        TransactionName = Localization.Revit.Commands_EditRoomDetection_Name,
                    })
            );

            // This is the last of the eight stores. A new kind needs its own scoped and legacy
            // schemas with fresh Guids, a get-only property and a resolution block like this one.
            LightPresets = container.Resolve<RevitEmbeddedDataObjects>(
                DependencyOverride.Create(
                    new EmbeddedDataObjectConfiguration
                    {
                        IndividualStorageAccess = new IndividualStorageEmbeddedDataAccess(LightPresetsSchema),
                        LegacyAccess = new LegacyEmbeddedDataAccess(LegacyLightPresetsSchema),
                        TransactionName = Localization.Revit.Commands_EditLightPresets_Name,
                    })
            );
        }
    }
}
