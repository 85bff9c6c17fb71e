/*
 * Presents one entry of the host's material list as a CAD material tied to a single document.
 * Reads and writes run through the CAD dispatcher for that document. They fetch or update the
 * native material by the entry's Id and convert between native and CAD forms. The native material
 * last read or written is kept, and the next write converts onto it as its base, so a write is
 * meant to follow a read. Import runs both steps directly, for callers already inside a dispatcher
 * call.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.Materials;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Material.Conversion;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexMaterial : ICadMaterial
    {
        private readonly IWrappedMaterialApi _materialApi;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private NativeMaterial _serializedNativeMaterial;

        public MaterialEntry MaterialEntry { get; set; }

        public SollavexMaterial(
            Cad.Documents.ICadDocument document,
            MaterialEntry materialEntry,
            IWrappedMaterialApi materialApi,
            ICadDispatcher cadDispatcher,
            IFileSystemProvider fileSystemProvider,
            ILogger logger)
        {
            _materialApi = materialApi;
            _cadDispatcher = cadDispatcher;
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;

            MaterialEntry = materialEntry;

            Document = document;
        }

        public Cad.Documents.ICadDocument Document { get; }

        public string Name => MaterialEntry.Name;

        /// <summary>
        /// Built anew on each access; when the entry's color is not explicit, the all-ones vector
        /// stands in for it.
        /// </summary>
        public MaterialPreview Preview => new MaterialPreview
        {
            Color = MaterialEntry.Color.ToExplicitOrDefault(GlmSharp.dvec3.Ones),
            MaterialType = MaterialEntry.Type,
        };

        public Task<Cad.Materials.Material> ReadAsync(TextureSourceOption textureSourceOption = TextureSourceOption.Default) => _cadDispatcher.InvokeAsync(Document, () =>
        {
            Read();
            return MaterialConverter.ConvertNativeMaterialToCadMaterial(_serializedNativeMaterial, true);
        });

        private void Read() => _serializedNativeMaterial = _materialApi.GetMaterial(MaterialEntry.Id);

        public Task WriteAsync(Cad.Materials.Material data) => _cadDispatcher.InvokeAsync(Document, () => Write(data));

        private void Write(Cad.Materials.Material cadMaterial)
        {
            // The cached native material is passed as the base, so the result reflects whatever
            // the last Read or Write stored.
            var nativeMaterial = MaterialConverter.ConvertCadMaterialToNativeMaterial(cadMaterial, _serializedNativeMaterial, _fileSystemProvider, _logger);
            _materialApi.UpdateMaterial(nativeMaterial);

            // Cached only after UpdateMaterial returns; if the update throws, the earlier base
            // stays in place.
            _serializedNativeMaterial = nativeMaterial;
        }

        /// <summary>
        /// Runs on the caller's thread with no dispatching; reading first refreshes the cached base
        /// so the write builds on the material's current state.
        /// </summary>
        public void Import(Cad.Materials.Material cadMaterial)
        {
            Read();
            Write(cadMaterial);
        }
    }
}
