/*
 * Serves as the root host object that bundles every CAD service the plugin exposes, from
 * documents, views and materials to dialogs, sound and licensing, behind one ICad instance. The
 * class holds no logic of its own. Each service property carries Unity's Dependency attribute, so
 * the container fills it by property injection when it builds the object.
 */
using System;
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
using Eltador.Localization;
using Unity;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexCad : ICad
    {
        /// <summary>
        /// Injected properties are set only after construction, so none of these services can be
        /// used from a constructor. An instance created with new instead of through the container
        /// leaves all of them null.
        /// </summary>
        [Dependency]
        public ICadDebug Debug { get; set; }

        [Dependency]
        public ICadConfiguration Configuration { get; set; }

        [Dependency]
        public ICadLicense License { get; set; }

        [Dependency]
        public ICadEnvironment Environment { get; set; }

        [Dependency]
        public ICadAssets Assets { get; set; }

        [Dependency]
        public ICadSound Sound { get; set; }

        [Dependency]
        public ICadUploadManagement UploadManagement { get; set; }

        [Dependency]
        public ICadSettings Settings { get; set; }

        [Dependency]
        public ICadFeedbackDialog FeedbackDialog { get; set; }

        [Dependency]
        public ICadAboutDialog AboutDialog { get; set; }

        [Dependency]
        public ICadRenderingSync RenderingSync { get; set; }

        [Dependency]
        public ICadDocuments Documents { get; set; }

        [Dependency]
        public ICadEmbeddedData EmbeddedData { get; set; }

        [Dependency]
        public ICadViews Views { get; set; }

        [Dependency]
        public ICadStoredRenderings StoredRenderings { get; set; }

        [Dependency]
        public ICadMaterials Materials { get; set; }

        [Dependency]
        public ICadSiteLocations SiteLocations { get; set; }

        [Dependency]
        public ICadCustomObjects CustomObjects { get; set; }
    }
}
