/*
 * Copies bump-map settings between a renderer `Material`, a `MaterialDefinition` and a
 * `MaterialParameter`. Definition-to-material and material-to-definition run as near-inverses: a
 * non-normal-map strength is stored multiplied by 10 in `BumpAmount` and divided by 10 on the way
 * back. For example, strength 0.35 becomes `BumpAmount` 3.5 and then 0.35 again. A strength of 1.7
 * goes through `MathUtil.Clamp` with bounds -1 and 1, so it becomes 10 and returns as 1.0.
 */
namespace MaterialConversion
{
    using Eltador.RendererApi;

    public static class BumpMapConverter
    {
        public static void CopyBumpToSettings(Material pMaterial, MaterialDefinition pShader)
        {
            // Only a bitmap bump shader carries an image and strength, so any other shader leaves
            // the definition unchanged.
            if (!(pMaterial.BumpShader is BitmapBumpShader material))
            {
                return;
            }

            pShader.BumpTexture = material.ImageBuffer;
            // When `Attached` is null, the `?.` passes null and the helper chooses the parameters.
            pShader.BumpTextureParameters = TextureParameterHelper.GetOrDefaultParameters(pMaterial.Attached?.BumpTextureParameters);
            ApplyBumpStrength(pShader, material.BumpStrength);
        }

        private static void ApplyBumpStrength(MaterialDefinition pShader, double pBumpStrength)
        {
            if (pShader.BumpMapType == BumpMapMode.NormalMap)
            {
                // Normal-map intensity is passed through `MathUtil.Clamp` with bounds 0 and 2 and
                // is not scaled.
                pShader.NormalMapIntensity = MathUtil.Clamp(pBumpStrength, 0, 2);
            } else
            {
                pShader.BumpAmount = MathUtil.Clamp(pBumpStrength, -1, 1) * 10;
            }
        }

        public static void ApplyBumpToMaterial(MaterialDefinition pShader, Material pMaterial)
        {
            // For an attached bump shader, only the texture is copied to `Attached`; the shader
            // and strength stay as they are.
            if (pMaterial.BumpShader is AttachedBumpShader)
            {
                pMaterial.Attached.BumpTexture = pShader.BumpTexture;
                return;
            }

            if (pShader.BumpTexture != null)
            {
                // An existing bitmap shader is reused so its other settings are kept; otherwise a
                // new one is created.
                if (!(pMaterial.BumpShader is BitmapBumpShader bumpShader))
                {
                    bumpShader = new BitmapBumpShader();
                }
                bumpShader.ImageBuffer = pShader.BumpTexture;
                ApplyBumpStrength(bumpShader, pShader);

                pMaterial.BumpShader = bumpShader;
                return;
            }

            // With no texture, any previous bump shader is replaced by a plain one.
            pMaterial.BumpShader = new PlainBumpShader();

        }

        private static void ApplyBumpStrength(BitmapBumpShader pMaterial, MaterialDefinition pShader)
        {
            if (pShader.BumpMapType == BumpMapMode.NormalMap)
            {
                pMaterial.BumpStrength = pShader.NormalMapIntensity;
            } else
            {
                // Inverse of the ×10 scaling: for example, `BumpAmount` -4 gives strength -0.4.
                pMaterial.BumpStrength = pShader.BumpAmount / 10;
            }
        }

        public static void ApplyBumpToParameters(ref MaterialParameter pShader, AttachedObject pMaterial)
        {
            pShader.bumpMapKind = pMaterial.BumpMapType;
            // `Image` and `Default` read `BumpAmount`, and every other mode reads the normal-map
            // intensity; both are narrowed to float with no ×10 scaling.
            if (pMaterial.BumpMapType == BumpMapMode.Image || pMaterial.BumpMapType == BumpMapMode.Default)
            {
                pShader.bumpAmount = (float)pMaterial.BumpAmount;
            }
            else
            {
                pShader.bumpAmount = (float)pMaterial.NormalMapIntensity;
            }
        }
    }
}
