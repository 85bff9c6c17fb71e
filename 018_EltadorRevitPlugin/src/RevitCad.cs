/*
 * Bundles the Revit implementations of the CAD host services into one ICad object. The constructor
 * takes seventeen service objects and stores each in the get-only property of the same interface
 * type, so the set is fixed once the object exists. The class does no work of its own and checks
 * nothing: callers reach each capability through its property, and a null argument is simply
 * stored as it is.
 */
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Sounds;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Views;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Holds data and functionality related to the Revit program.
    /// </summary>
    public class RevitCad : ICad
    {
        public ICadConfiguration Configuration { get; }
        
        public ICadLicense License { get; }
        
        public ICadEnvironment Environment { get; }

        public ICadAssets Assets { get; }
        
        public ICadSound Sound { get; }
        
        public ICadUploadManagement UploadManagement { get; }

        public ICadSettings Settings { get; }

        public ICadFeedbackDialog FeedbackDialog { get; }

        public ICadAboutDialog AboutDialog { get; }

        public ICadRenderingSync RenderingSync { get; }

        public ICadDocuments Documents { get; }

        public ICadEmbeddedData EmbeddedData { get; }

        public ICadViews Views { get; }

        public ICadStoredRenderings StoredRenderings { get; }

        public ICadMaterials Materials { get; }

        public ICadSiteLocations SiteLocations { get; }

        public ICadCustomObjects CustomObjects { get; }

        public RevitCad(ICadConfiguration configuration,
                        ICadLicense license,
                        ICadEnvironment environment,
                        ICadAssets assets,
                        ICadSound sound,
                        ICadUploadManagement uploadManagement,
                        ICadSettings settings,
                        ICadFeedbackDialog feedbackDialog,
                        ICadAboutDialog aboutDialog,
                        ICadRenderingSync renderingSync,
                        ICadDocuments documents,
                        ICadEmbeddedData embeddedData,
                        ICadViews views,
                        ICadStoredRenderings storedRenderings,
                        ICadMaterials materials,
                        ICadSiteLocations siteLocations,
                        ICadCustomObjects customObjects)
        {
            // Each argument maps one-to-one onto the property with the same interface type.
            // Because the properties have no setters, this constructor is the only place any of
            // them is assigned.
            Configuration = configuration;
            License = license;
            Environment = environment;
            Assets = assets;
            Sound = sound;
            UploadManagement = uploadManagement;
            Settings = settings;
            FeedbackDialog = feedbackDialog;
            AboutDialog = aboutDialog;
            RenderingSync = renderingSync;
            Documents = documents;
            EmbeddedData = embeddedData;
            Views = views;
            StoredRenderings = storedRenderings;
            Materials = materials;
            SiteLocations = siteLocations;
            CustomObjects = customObjects;
        }
    }
}
