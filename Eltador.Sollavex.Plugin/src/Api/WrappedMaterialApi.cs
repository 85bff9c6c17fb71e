/*
 * Moves materials between the host and model objects. Listing builds light entries from only the
 * color shader and attached data, while GetMaterial reads the full material and then its attached
 * data in a second host call. Create and update marshal the model into structs holding unmanaged
 * image copies, call the host, and free those copies whatever happens. Host callbacks and
 * successful updates raise events with a freshly queried entry list, through InvokeAndCatch so one
 * failing subscriber does not stop the rest.
 */
using System;
using System.Collections.Generic;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.LowLevel;
using Eltador.Sollavex.Plugin.Material.Conversion;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Reads, creates and updates host materials, and raises the host's material callbacks as
    /// events carrying the new entry lists.
    /// </summary>
    public class WrappedMaterialApi : UnmanagedCallbackHandler<MaterialDelegateContainer>, IWrappedMaterialApi
    {
        private readonly IHostApi _hostApi;
        private readonly ILogger _logger;

        public event EventHandler<MaterialListChangedEventArgs> MaterialListChanged;
        public event EventHandler<MaterialListChangedEventArgs> MaterialListFromExternalDocumentsChanged;
        public event EventHandler<MaterialListChangedEventArgs> MaterialContentChanged;

        public WrappedMaterialApi(IHostApi hostApi, ILogger logger)
        {
            _hostApi = hostApi;
            _logger = logger;

            InitializeUnmanagedCallbacks();
        }

        protected override MaterialDelegateContainer CreateCallbackContainer() =>
            new(OnMaterialListChanged, OnMaterialListFromExternalDocumentsChanged, OnMaterialContentChanged);

        protected override void RegisterCallbacks(MaterialDelegateContainer callbacks) => _hostApi.RegisterMaterialEvents(callbacks);

        protected override void UnregisterCallbacks() => _hostApi.UnregisterMaterialEvents();

        public MaterialEntry[] GetAllMaterialEntries(bool fromExternalDocument)
        {
            var entries = new List<MaterialEntry>();
            _hostApi.GetAllMaterials(fromExternalDocument, entry => entries.Add(ParseMaterialEntry(entry)));
            return entries.ToArray();
        }

        /// <summary>
        /// An entry carries the color shader and attached data only; the other shaders count as
        /// unsupported until the full material is read.
        /// </summary>
        private static MaterialEntry ParseMaterialEntry(Marshaling.MaterialEntry entry)
        {
            var material = new NativeMaterial
            {
                Id = entry.Id,
                Name = entry.Name,
                ColorShader = entry.ColorShader.Unmarshal($"{entry.Name}_Diffuse"),
                ReflectivityShader = new UnsupportedReflectivityShader(),
                TransparencyShader = new UnsupportedTransparencyShader(),
                BumpShader = new UnsupportedBumpShader(),
                Attached = entry.HasAttached ? entry.Attached.Unmarshal(entry.Name, default) : null
            };

            // The host's content hash goes straight into the converted entry.
            return MaterialConverter.ConvertNativeMaterialToMaterialEntry(material, entry.ContentHash);
        }

        public NativeMaterial GetMaterial(int id)
        {
            NativeMaterial material = null;
            // Null comes back both when the host reports failure and when it reports success
            // without calling back.
            if (!_hostApi.TryGetSollavexMaterialById(id, nativeMaterial => material = nativeMaterial.Unmarshal()) || material == null)
            {
                return null;
            }

            // Attached data and its images come from a separate host call whose result is ignored.
            // If that call fails or never calls back, Attached is left as the first read set it.
            _hostApi.TryGetEltadorMaterialById(id, (eltadorMaterial, images) => material.Attached = eltadorMaterial.Unmarshal(material.Name, images));
            return material;
        }

        public void UpdateMaterial(NativeMaterial nativeMaterial)
        {
            var updated = WithMarshaled(nativeMaterial, (material, attached, images) => _hostApi.TryUpdateMaterial(material, attached, images));

            // The content event is raised only after a successful update, with the local list
            // (false), as the host's content callback does.
            if (updated)
            {
                MaterialContentChanged.InvokeAndCatch(this, new MaterialListChangedEventArgs(GetAllMaterialEntries(false)), _logger);
            }
            else
            {
                _logger.LogWarning($"Could not update material {nativeMaterial.Id}.");
            }
        }

        public bool TryCreateMaterial(NativeMaterial nativeMaterial, out MaterialEntry materialEntry)
        {
            MaterialEntry created = null;
            var result = WithMarshaled(nativeMaterial, (material, attached, images) =>
                _hostApi.TryCreateMaterial(material, attached, images, entry => created = ParseMaterialEntry(entry)));

            materialEntry = created;
            // Success needs both a true result and a callback that delivered the entry; otherwise
            // materialEntry is null.
            return result && created != null;
        }

        /// <summary>
        /// Image bytes are copied to unmanaged memory for the host call and freed after it.
        /// </summary>
        private static bool WithMarshaled(NativeMaterial nativeMaterial,
            Func<Marshaling.NativeMaterial, Marshaling.EltadorMaterial, Marshaling.MaterialAttachedImages, bool> call)
        {
            var material = new Marshaling.NativeMaterial(nativeMaterial);
            // Without attached data, both attached structs stay default and no attached images are
            // copied.
            var attached = nativeMaterial.Attached != null ? new Marshaling.EltadorMaterial(nativeMaterial.Attached) : default;
            var images = nativeMaterial.Attached != null ? new Marshaling.MaterialAttachedImages(nativeMaterial.Attached) : default;
            // The finally block frees every image slot even when the host call throws or returns
            // false. It frees each shader's image whether or not that shader's type uses one.
            try
            {
                return call(material, attached, images);
            }
            finally
            {
                material.ColorShader.Image.Free();
                material.ReflectivityShader.Image.Free();
                material.TransparencyShader.Image.Free();
                material.BumpShader.Image.Free();
                images.DiffuseTexture.Free();
                images.BumpTexture.Free();
                images.RoughnessTexture.Free();
                images.MaskTexture.Free();
            }
        }

        private void OnMaterialListChanged() =>
            MaterialListChanged.InvokeAndCatch(this, new MaterialListChangedEventArgs(GetAllMaterialEntries(false)), _logger);

        /// <summary>
        /// External-document changes list with true, while the other two callbacks list the local
        /// materials with false.
        /// </summary>
        private void OnMaterialListFromExternalDocumentsChanged() =>
            MaterialListFromExternalDocumentsChanged.InvokeAndCatch(this, new MaterialListChangedEventArgs(GetAllMaterialEntries(true)), _logger);

        private void OnMaterialContentChanged() =>
            MaterialContentChanged.InvokeAndCatch(this, new MaterialListChangedEventArgs(GetAllMaterialEntries(false)), _logger);
    }
}
