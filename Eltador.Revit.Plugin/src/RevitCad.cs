/*
 * Bundles the seventeen Revit-side services into one ICad object. The constructor receives one
 * instance per service and stores it unchanged in the matching get-only property, so the same
 * instances are returned for the life of the object. Other plugin code can then reach any host
 * service through this single object instead of taking each service separately. No service is
 * created, checked or wrapped here; each property is a plain pass-through of what the caller
 * supplied.
 */
using System;
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Threading;
using Microsoft.Extensions.DependencyInjection;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Holds only references and has no behaviour of its own, so every call made through a property
    /// lands directly on the injected implementation.
    /// </summary>
    public class RevitCad : ICad
    {
        /// <summary>
        /// There are no null checks, so a null argument is stored as is and only fails later, when
        /// a caller uses that property. Because the properties are get-only, the constructor is the
        /// only place where a service can be set or replaced.
        /// </summary>
        public RevitCad(
            ICadConfiguration configuration,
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
            // The assignments follow the parameter order one-to-one. A parameter added to the
            // constructor also needs a matching property and assignment here, or its value is
            // silently dropped.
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
    }
}
