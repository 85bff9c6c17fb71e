/*
 * Connects the native material interface to managed code in both directions. The constructor
 * registers three callbacks. Each callback turns a span of native entries into managed entries
 * with ParseMaterialEntry and raises its matching event. Dispose registers an empty callback set
 * in their place. GetMaterial reads one material plus its optional attached data, while
 * UpdateMaterial pins and marshals a managed material, sends it to the native side, frees the
 * marshaled images and, on success, raises MaterialContentChanged.
 */
using System;
using Eltador.Core;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Material.Conversion;
using Eltador.Sollavex.Plugin.Models;
using NativeMaterial = Eltador.Sollavex.Plugin.Models.NativeMaterial;
using MaterialEntry = Eltador.Sollavex.Plugin.Models.MaterialEntry;

namespace Eltador.Sollavex.Plugin.Api
{
    public partial class MaterialApi : Disposable, IMaterialApi
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the registered callback set for the life of this object, so the delegates handed
        /// to the native side stay referenced by it.
        /// </summary>
        private readonly DoNotInline<NativeMaterialApi.MaterialCallbacks> _callbacks;

        public event EventHandler<MaterialListChangedEventArgs> MaterialListChanged;
        public event EventHandler<MaterialListChangedEventArgs> MaterialListFromExternalDocumentsChanged;
        public event EventHandler<MaterialListChangedEventArgs> MaterialContentChanged;

        public MaterialApi(ILogger logger)
        {
            _logger = logger;

            _callbacks = new NativeMaterialApi.MaterialCallbacks(
                OnMaterialListChanged,
                OnMaterialListFromExternalDocumentsChanged,
                OnMaterialContentChanged
            );

            // The handlers read _logger, so it is assigned above before registration.
            NativeMaterialApi.SetCallback(in _callbacks.Value);
        }

        private static MaterialEntry ParseMaterialEntry(in NativeMaterialApi.MaterialEntry materialEntry)
        {
            var materialName = materialEntry.Name.GetString();

            // Only the color shader is read from the entry, named after the material plus a
            // suffix, e.g. "Brick" gives "Brick_Diffuse". The other three shaders are always
            // unsupported placeholders, and Attached stays null when the entry has none.
            var material = new NativeMaterial
            {
                Id = materialEntry.Id,
                Name = materialName,

                ColorShader = materialEntry.ColorShader.Unmarshal($"{materialName}_Diffuse"),
                ReflectivityShader = new UnsupportedReflectivityShader(),
                TransparencyShader = new UnsupportedTransparencyShader(),
                BumpShader = new UnsupportedBumpShader(),

                Attached = materialEntry.HasAttached
                    ? materialEntry.Attached.Unmarshal(materialName, default(MaterialAttachedImages))
                    : null
            };

            return MaterialConverter.ConvertNativeMaterialToMaterialEntry(material, materialEntry.ContentHash);
        }

        public unsafe NativeMaterial GetMaterial(int id)
        {
            // Returns null when the native lookup fails. Both native handles are disposed only
            // when their using scopes end, after Unmarshal has read through their pointers.
            using (var nativeMaterial = NativeMaterialApi.TryGetSollavexMaterial(id))
            {
                if (!nativeMaterial)
                    return null;

                var managedMaterial = nativeMaterial.Value->Unmarshal();
                // Attached data is optional: when this second lookup fails, the material is still
                // returned with Attached as the first Unmarshal left it.
                using var eltadorMaterial = NativeMaterialApi.TryGetEltadorMaterial(id);
                if (eltadorMaterial)
                    managedMaterial.Attached = eltadorMaterial.Value->Unmarshal(managedMaterial.Name);
                return managedMaterial;
            }
        }

        public unsafe void UpdateMaterial(NativeMaterial nativeMaterial)
        {
            // Null name and path become empty strings, so fixed always has a string to pin and the
            // spans get length zero.
            var nativeMaterialName = nativeMaterial.Name ?? string.Empty;
            var imagePath = nativeMaterial.Attached.VideoFilePath ?? string.Empty;

            // Pinning keeps both strings in place while the spans point into them, up to the end
            // of this block.
            fixed (char* materialNamePtr = nativeMaterialName, pPathPtr = imagePath)
            {
                var namePtrSpan = new UnmanagedSpan<char>(materialNamePtr, nativeMaterialName.Length);

                var materialToMarshal = new Marshaling.NativeMaterial(nativeMaterial, namePtrSpan);
                var pPathSpan = new UnmanagedSpan<char>(pPathPtr, imagePath.Length);

                var eltadorMaterialToMarshal = new Marshaling.EltadorMaterial(nativeMaterial.Attached, in pPathSpan);
                var images = new MaterialAttachedImages(nativeMaterial.Attached);

                var result = NativeMaterialApi.TryUpdateMaterial(in materialToMarshal, in eltadorMaterialToMarshal, in images);

                // The marshaled shader and texture images are freed once the native call returns,
                // on success and failure alike.
                materialToMarshal.ColorShader.Image.Free();
                materialToMarshal.ReflectivityShader.Image.Free();
                materialToMarshal.TransparencyShader.Image.Free();
                materialToMarshal.BumpShader.Image.Free();

                images.DiffuseTexture.Free();
                images.RoughnessTexture.Free();
                images.MaskTexture.Free();
                images.BumpTexture.Free();

                if (result)
                {
                    // On success the whole entry list, not just this material, is read again and
                    // sent with MaterialContentChanged.
                    var eventArgs = new MaterialListChangedEventArgs(GetAllMaterialEntries(false));
                    MaterialContentChanged.InvokeAndCatch(this, eventArgs, _logger);
                }
                else
                {
                    _logger.LogWarning($"Could not update material {nativeMaterial.Id}.");
                }
            }
        }

        /// <summary>
        /// Each native callback builds the managed entries during the call and raises its event
        /// through InvokeAndCatch with the logger. The three handlers differ only in which event
        /// they raise.
        /// </summary>
        private void OnMaterialListChanged(in UnmanagedSpan<NativeMaterialApi.MaterialEntry> entries)
        {
            var eventArgs = new MaterialListChangedEventArgs(
                entries.ToArray(m => ParseMaterialEntry(in m)));

            MaterialListChanged.InvokeAndCatch(this, eventArgs, _logger);
        }

        private void OnMaterialListFromExternalDocumentsChanged(in UnmanagedSpan<NativeMaterialApi.MaterialEntry> entries)
        {
            var eventArgs = new MaterialListChangedEventArgs(
                entries.ToArray(m => ParseMaterialEntry(in m)));

            MaterialListFromExternalDocumentsChanged.InvokeAndCatch(this, eventArgs, _logger);
        }

        private void OnMaterialContentChanged(in UnmanagedSpan<NativeMaterialApi.MaterialEntry> entries)
        {
            var eventArgs = new MaterialListChangedEventArgs(
                entries.ToArray(m => ParseMaterialEntry(in m)));

            MaterialContentChanged.InvokeAndCatch(this, eventArgs, _logger);
        }

        protected override void Dispose(bool disposing)
        {
            // Replaces the registration from the constructor with an empty callback set, whether
            // disposing is true or false.
            NativeMaterialApi.MaterialCallbacks callbacks = default;
            NativeMaterialApi.SetCallback(in callbacks);
        }
    }
}
