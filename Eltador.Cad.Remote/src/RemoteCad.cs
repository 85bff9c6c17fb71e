/*
 * Builds the root CAD proxy and registers every remote type it depends on. The factory writes the
 * seventeen service objects as remote references, and the reader reads them back in the identical
 * order, so adding, removing or reordering a service must change both lambdas together. After
 * reading, the embedded-data proxy is bound to the documents proxy before the RemoteCad is
 * created. Configure also calls each service's own Configure, plus those for export progress and
 * exceptions, so one call prepares a RemoteLogic for the whole CAD object graph.
 */
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;
using Eltador.Remote;


namespace Eltador.Cad.Remote
{
    /// <summary>
    /// Holds only references to service proxies; it registers no remote methods of its own, and the
    /// factory reader sets every member once.
    /// </summary>
    public class RemoteCad : RemoteProxy<ICad>, ICad
    {
        public required ICadConfiguration Configuration { get; init; }
        public required ICadLicense License { get; init; }
        public required ICadEnvironment Environment { get; init; }
        public required ICadAssets Assets { get; init; }
        public required ICadSound Sound { get; init; }
        public required ICadUploadManagement UploadManagement { get; init; }
        public required ICadSettings Settings { get; init; }
        public required ICadFeedbackDialog FeedbackDialog { get; init; }
        public required ICadAboutDialog AboutDialog { get; init; }
        public required ICadRenderingSync RenderingSync { get; init; }
        public required ICadDocuments Documents { get; init; }
        public required ICadEmbeddedData EmbeddedData { get; init; }
        public required ICadViews Views { get; init; }
        public required ICadStoredRenderings StoredRenderings { get; init; }
        public required ICadMaterials Materials { get; init; }
        public required ICadSiteLocations SiteLocations { get; init; }
        public required ICadCustomObjects CustomObjects { get; init; }

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            // DefineType links the ICad interface to RemoteCad as its proxy class, and the Factory
            // below attaches to that definition.
            var type = logic.DefineType<ICad, RemoteCad>();

            // The writer runs against the real ICad and the async reader produces the proxy; each
            // line of one pairs with the line at the same position in the other.
            type.Factory(MethodIds.Cad_Initialize,
                static (response, target) =>
                {
                    response.WriteReference(target.Configuration);
                    response.WriteReference(target.License);
                    response.WriteReference(target.Environment);
                    response.WriteReference(target.Assets);
                    response.WriteReference(target.Sound);
                    response.WriteReference(target.UploadManagement);
                    response.WriteReference(target.Settings);
                    response.WriteReference(target.FeedbackDialog);
                    response.WriteReference(target.AboutDialog);
                    response.WriteReference(target.RenderingSync);
                    response.WriteReference(target.Documents);
                    response.WriteReference(target.EmbeddedData);
                    response.WriteReference(target.Views);
                    response.WriteReference(target.StoredRenderings);
                    response.WriteReference(target.Materials);
                    response.WriteReference(target.SiteLocations);
                    response.WriteReference(target.CustomObjects);
                },
                async static response =>
                {
                    // Each reference is awaited before the next is read, which keeps the stream
                    // position in step with the writer's order; swapping two lines here without
                    // swapping them above would bind an object to the wrong property.
                    var configuration = await response.ReadReferenceAsync<ICadConfiguration>();
                    var license = await response.ReadReferenceAsync<ICadLicense>();
                    var environment = await response.ReadReferenceAsync<ICadEnvironment>();
                    var assets = await response.ReadReferenceAsync<ICadAssets>();
                    var sound = await response.ReadReferenceAsync<ICadSound>();
                    var uploadManagement = await response.ReadReferenceAsync<ICadUploadManagement>();
                    var settings = await response.ReadReferenceAsync<ICadSettings>();
                    var feedbackDialog = await response.ReadReferenceAsync<ICadFeedbackDialog>();
                    var aboutDialog = await response.ReadReferenceAsync<ICadAboutDialog>();
                    var renderingSync = await response.ReadReferenceAsync<ICadRenderingSync>();
                    var documents = await response.ReadReferenceAsync<ICadDocuments>();
                    var embeddedData = await response.ReadReferenceAsync<ICadEmbeddedData>();
                    var views = await response.ReadReferenceAsync<ICadViews>();
                    var storedRenderings = await response.ReadReferenceAsync<ICadStoredRenderings>();
                    var materials = await response.ReadReferenceAsync<ICadMaterials>();
                    var siteLocation = await response.ReadReferenceAsync<ICadSiteLocations>();
                    var customObjects = await response.ReadReferenceAsync<ICadCustomObjects>();

                    // The cast assumes the reader produced a RemoteCadEmbeddedData; any other
                    // ICadEmbeddedData implementation would throw InvalidCastException here.
                    // Binding runs before construction, so the embedded-data proxy is already tied
                    // to the documents when the RemoteCad is returned.
                    await ((RemoteCadEmbeddedData)embeddedData).BindToDocumentsAsync(documents);

                    // The object initializer has to set every required property, or it will not
                    // compile.
                    return new RemoteCad()
                    {
                        Configuration = configuration,
                        License = license,
                        Environment = environment,
                        Assets = assets,
                        Sound = sound,
                        UploadManagement = uploadManagement,
                        Settings = settings,
                        FeedbackDialog = feedbackDialog,
                        AboutDialog = aboutDialog,
                        RenderingSync = renderingSync,
                        Documents = documents,
                        EmbeddedData = embeddedData,
                        Views = views,
                        StoredRenderings = storedRenderings,
                        Materials = materials,
                        SiteLocations = siteLocation,
                        CustomObjects = customObjects,
                    };
                });

            // Registers the types whose references the factory above reads. RemoteExportProgress
            // and RemoteCadExceptions have no matching property here but are registered through
            // this same entry point.
            RemoteCadConfiguration.Configure(logic);
            RemoteCadLicense.Configure(logic);
            RemoteCadEnvironment.Configure(logic);
            RemoteCadAssets.Configure(logic);
            RemoteCadSound.Configure(logic);
            RemoteCadUploadManagement.Configure(logic);
            RemoteCadSettings.Configure(logic);
            RemoteCadFeedbackDialog.Configure(logic);
            RemoteCadAboutDialog.Configure(logic);
            RemoteCadRenderingSync.Configure(logic);
            RemoteCadDocuments.Configure(logic);
            RemoteCadEmbeddedData.Configure(logic);
            RemoteCadViews.Configure(logic);
            RemoteCadStoredRenderings.Configure(logic);
            RemoteCadMaterials.Configure(logic);
            RemoteCadSiteLocations.Configure(logic);
            RemoteCadCustomObjects.Configure(logic);
            RemoteExportProgress.Configure(logic);
            RemoteCadExceptions.Configure(logic);
        }
    }
}
