/*
 * Converts materials both ways between NativeMaterial and IntermediateFileContentMaterial. Going
 * to the intermediate form, the data is seeded from the material's Attached object or from
 * defaults, then the four shaders update it in turn, and the editor flag decides whether textures
 * get a filename hint. Going back, a new NativeMaterial is built from the intermediate data, with
 * the old material supplying the Id and a base for each shader and for Attached.
 */
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class NativeMaterialExtensions
    {
        public static IntermediateFileContentMaterial ConvertToIntermediateFileContentMaterial(this NativeMaterial nativeMaterial, bool isExportForMaterialEditor)
        {
            // Null texture slots are skipped, so a material without a given texture keeps that
            // slot null rather than gaining an empty texture.
            void SetEmbeddedTextureText(FileContentTexture texture)
            {
                if (texture != null)
                {
                    texture.FilenameHint = Eltador.Localization.Sollavex.Material_Texture_DefaultFileName;
                }
            }

            IntermediateFileContentMaterial intermediateMaterial;
            var entersMaterial = nativeMaterial.Attached;
            // Without an Attached object, the data comes from defaults and keywords for this
            // native material; otherwise Attached converts itself, with the native material's Name
            // passed along.
            if (entersMaterial == null)
            {
                intermediateMaterial = new IntermediateFileContentMaterial { Data = IntermediateMaterialExtensions.CreateWithDefaultValuesAndKeywords(nativeMaterial) };
            }
            else
            {
                intermediateMaterial = entersMaterial.ConvertToIntermediateFileContentMaterial(nativeMaterial.Name);
            }
            
            // The four updates run after the seed step; with no Attached object, the
            // null-conditional passes null texture parameters to each of them.
            intermediateMaterial.UpdateFromColorShader(nativeMaterial.ColorShader, nativeMaterial.Attached?.DiffuseTextureParameters);
            intermediateMaterial.UpdateFromBumpShader(nativeMaterial.BumpShader, nativeMaterial.Attached?.BumpTextureParameters);
            intermediateMaterial.UpdateFromTransparencyShader(nativeMaterial.TransparencyShader, nativeMaterial.Attached?.MaskTextureParameters);
            intermediateMaterial.UpdateFromReflectivityShader(nativeMaterial.ReflectivityShader, nativeMaterial.Attached?.RoughnessTextureParameters);

            // Only editor exports get the localized default filename, and every texture that is
            // present gets the same one.
            if (isExportForMaterialEditor)
            {
                SetEmbeddedTextureText(intermediateMaterial.DiffuseTexture);
                SetEmbeddedTextureText(intermediateMaterial.BumpTexture);
                SetEmbeddedTextureText(intermediateMaterial.RoughnessTexture);
                SetEmbeddedTextureText(intermediateMaterial.MaskTexture);
            }

            return intermediateMaterial;
        }

        public static NativeMaterial ConvertToNativeMaterial(this IntermediateFileContentMaterial intermediateMaterial, NativeMaterial oldNativeMaterial)
        {
            // oldNativeMaterial is only read; the result is a fresh instance whose Name follows
            // the intermediate data, not the old material.
            return new NativeMaterial
            {
                Id = oldNativeMaterial.Id,                

                Name = intermediateMaterial.Data.Name,

                ColorShader = intermediateMaterial.ConvertToColorShader(oldNativeMaterial.ColorShader),
                BumpShader = intermediateMaterial.ConvertToBumpShader(oldNativeMaterial.BumpShader),
                TransparencyShader = intermediateMaterial.ConvertToTransparencyShader(oldNativeMaterial.TransparencyShader),
                ReflectivityShader = intermediateMaterial.ConvertToReflectivityShader(oldNativeMaterial.ReflectivityShader),

                Attached = intermediateMaterial.ConvertToEltadorMaterial(oldNativeMaterial)
            };
        }
    }
}
