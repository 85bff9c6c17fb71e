/*
 * Sends a library material into the current rendering session in place of the material named by
 * TargetMaterialId, and can revert that replacement. Both overrides first look up the current
 * session and then the target material instance, and they return without doing anything if either
 * is missing. Sending turns the exchangeable package into an exported material and then runs it
 * through the injected converter before overwriting. Reverting reads the instance's own stored
 * material again and writes that back.
 */
using System.Threading.Tasks;
using Eltador.Cad.Materials;
using Eltador.Content;
using Eltador.EltadorSettings.Localization;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.MaterialLibrary;
using Eltador.License;
using Eltador.Materials;
using Eltador.Materials.ExchangeableExport;
using Eltador.Materials.ExchangeableImport;
using Eltador.Materials.Library;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.PromoCodes;
using Eltador.RendererApi;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyMaterialLibraryViewModel : MaterialLibraryViewModel
    {
        /// <summary>
        /// The current session is read on every call and not kept, so sends and reverts act on
        /// whichever session is current at that moment.
        /// </summary>
        private readonly CurrentRenderingSessionProvider _currentRenderingSessionProvider;
        private readonly ExportedMaterialConverter _exportedMaterialConverter;

        public ProxyMaterialLibraryViewModel(
            IMaterialDeploymentClient materialDeploymentClient,
            ILanguagesProvider languagesProvider,
            INewContentItemManager newContentItemManager,
            IExchangeableMaterialExporter exchangeableMaterialExporter,
            IMaterialImporter materialImporter,
            MaterialFavoritesManager materialFavoritesManager,
            IEltadorInstance eltadorInstance,
            ExchangeableMaterialTextureTempFilesHelper exchangeableMaterialTextureFilesHelper,
            IEltadorLicense eltadorLicense,
            IPromoCodeStorage promoCodeStorage,
            IProductVersionReader productVersionReader,
            ILogger logger,
            CurrentRenderingSessionProvider currentRenderingSessionProvider,
            ExportedMaterialConverter exportedMaterialConverter)
            : base(materialDeploymentClient,
                languagesProvider,
                newContentItemManager,
                exchangeableMaterialExporter,
                materialImporter,
                materialFavoritesManager,
                eltadorInstance,
                exchangeableMaterialTextureFilesHelper,
                eltadorLicense,
                promoCodeStorage,
                productVersionReader,
                logger)
        {
            _currentRenderingSessionProvider = currentRenderingSessionProvider;
            _exportedMaterialConverter = exportedMaterialConverter;
        }

        protected override async Task SendToEltadorAsync(ExchangeableMaterialPackage material)
        {
            var session = _currentRenderingSessionProvider.CurrentSession;
            if (session is null) return;

            // Without a matching material in the session there is nothing to replace, so the send
            // ends without converting anything.
            var materialToOverwrite = ProxyMaterialEntryProvider.ExtractMaterialInstance(TargetMaterialId);
            if (materialToOverwrite is null) return;

            // Conversion has two steps: first to the exported form with its transformation
            // coerced, then through the injected converter, which also receives the exported
            // material's name.
            var exportedMaterial = ExchangeableMaterialConverter.ConvertToExportedMaterialWithCoercedTransformation(material.Material);
            var transformedMaterial = _exportedMaterialConverter.Convert(exportedMaterial.Name, exportedMaterial);

            await session.OverwriteMaterialAsync(materialToOverwrite, transformedMaterial);
        }

        protected override async Task RevertInEltadorAsync()
        {
            var renderingSession = _currentRenderingSessionProvider.CurrentSession;
            if (renderingSession is null) return;

            var materialInstance = ProxyMaterialEntryProvider.ExtractMaterialInstance(TargetMaterialId);
            if (materialInstance is null) return;

            // The instance's own stored material is read back and written over the session copy,
            // so the session again shows that stored material.
            var loadedMaterial = await materialInstance.ReadAsync();
            await renderingSession.OverwriteMaterialAsync(materialInstance, loadedMaterial);
        }
    }
}
