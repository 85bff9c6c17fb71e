using System;
using System.Linq;
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.Materials;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;
using Material = Eltador.Cad.Materials.Material;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    // Static class to handle converting Materials to and from other formats
    public static class MaterialConverter
    {

        /// <summary>
        /// Converts a RenderQueueMaterial into a cad Material.
        /// </summary>
        /// <param name="renderQueueMaterial">The render queue material to convert.</param>
        /// <returns>The cad material</returns>
        public static Cad.Materials.Material ConvertRenderQueueMaterialBaseToCadMaterial(RenderQueueMaterialBase renderQueueMaterial)
        {
            // The queue material's alpha is dropped; only the rgb part becomes the object color.
            return renderQueueMaterial.ConvertToCadMaterial().WithObjectColor(renderQueueMaterial.Color.rgb);
        }


        /// <summary>
        /// Sends the material through the export form so its textures can be flipped, then rebuilds
        /// a cad material and replaces its object color with the given one.
        /// </summary>
        public static Cad.Materials.Material ConvertCadMaterialForOverwrite(Cad.Materials.Material cadMaterial,
            dvec3 color)
        {
            // 1. ConvertToIntermediateWriteMaterial
            var intermediateWriteMaterial = cadMaterial.ConvertToIntermediateWriteMaterial();
            
            // 2. Convert IntermediateWriteMaterial -> ExporteMaterial
            var intermediateExportMaterial = intermediateWriteMaterial.ConvertToExportMaterial();
            
            // 3. Flip Textures
            // 3.1 Flip textures in the IntermediateExportMaterial
            intermediateExportMaterial.FlipTextures();

            // 4. Convert IntermediateExportMaterial -> cadMaterial
            var convertedMaterial = intermediateExportMaterial.ConvertToCadMaterial();
            
            // 5. Overwrite color
            return convertedMaterial.WithObjectColor(color);
        }


        /// <summary>
        /// Converts a NativeMaterial into a cad material.
        /// </summary>
        /// <param name="nativeMaterial">the native material to convert.</param>
        /// <param name="isExportForMaterialEditor">if set to <c>true</c> the export is for the material editor.</param>
        /// <returns>the cad material</returns>
        public static Cad.Materials.Material ConvertNativeMaterialToCadMaterial(
            NativeMaterial nativeMaterial, bool isExportForMaterialEditor = true)
        {
            // Material editor exports default to true; the entry conversion below always passes
            // false.
            return nativeMaterial
                .ConvertToIntermediateFileContentMaterial(isExportForMaterialEditor)
                .ConvertToExportMaterial()
                .ConvertToCadMaterial();
        }
        

        /// <summary>
        /// Converts a cad material into a native material, based on an existing native material.
        /// </summary>
        /// <param name="cadMaterial">The cad material.</param>
        /// <param name="oldNativeMaterial">The old native material.</param>
        /// <returns>The native material.</returns>
        public static NativeMaterial ConvertCadMaterialToNativeMaterial(
            Cad.Materials.Material cadMaterial, NativeMaterial oldNativeMaterial, IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            // The old native material is the base for the result, so shader choices not carried by
            // the cad material come from it.
            return cadMaterial.ConvertToIntermediateWriteMaterial()
                .ConvertToFileContentMaterial(fileSystemProvider, logger).ConvertToNativeMaterial(oldNativeMaterial);
        }

        /// <summary>
        /// The shaders guessed from the cad material become the base that the converted content is
        /// written into.
        /// </summary>
        public static NativeMaterial ConvertImportedCadMaterialToNativeMaterial(Cad.Materials.Material cadMaterial, IFileSystemProvider fileSystemProvider,
            ILogger logger)
        {
            var initialNativeMaterial = MaterialImporter.CreateInitialNativeMaterialForImport(cadMaterial);
            return ConvertCadMaterialToNativeMaterial(cadMaterial, initialNativeMaterial, fileSystemProvider, logger);
        }

        /// <summary>
        /// Converts a NativeMaterial into a MaterialEntry.
        /// </summary>
        /// <param name="nativeMaterial">The native material.</param>
        /// <param name="materialContentHash">The material content hash.</param>
        /// <returns>The material entry.</returns>
        public static MaterialEntry ConvertNativeMaterialToMaterialEntry(NativeMaterial nativeMaterial, nuint materialContentHash)
        {
            return nativeMaterial.ConvertToIntermediateFileContentMaterial(false).ConvertToMaterialEntry(nativeMaterial.Id, materialContentHash);
        }
    }
}
