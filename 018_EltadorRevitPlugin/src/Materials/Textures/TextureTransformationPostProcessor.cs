/*
 * Reduces redundant texture transformations. When a material's albedo texture has an explicit
 * transformation, its roughness, height and transparency textures that carry the same matrix
 * within a tolerance are switched to an implicit transformation. The public entry point dispatches
 * on the concrete material type to gather those settings, the private overload reads the albedo
 * matrix, and UpdateTextureTransformation compares and replaces one texture at a time. Materials
 * of types not listed in the switch are left unchanged.
 */
using Eltador.UnitConversion;
using GlmSharp;
using System;
using Eltador.Cad.Materials;
using Math = System.Math;

namespace Eltador.Revit.Plugin.Materials.Textures;

public class TextureTransformationPostProcessor
{
    public void UpdateTextureTransformations(Eltador.Cad.Materials.Material material)
    {
        // A null Reflection turns roughness into null through ?., which fails the
        // TextureRoughnessSettings test below and is simply skipped.
        switch (material)
        {
            // Carpet, clearcoat and grass materials pass null transparency, so only their
            // roughness and height textures are considered.
            case CarpetMaterial carpetMaterial:
                UpdateTextureTransformations(
                    albedo: carpetMaterial.Albedo,
                    roughness: carpetMaterial.Reflection?.Roughness,
                    height: carpetMaterial.Height,
                    transparency: null);
                break;
            case ClearcoatMaterial clearcoatMaterial:
                UpdateTextureTransformations(
                    albedo: clearcoatMaterial.Albedo,
                    roughness: clearcoatMaterial.Reflection?.Roughness,
                    height: clearcoatMaterial.Height,
                    transparency: null);
                break;
            case DefaultMaterial defaultMaterial:
                UpdateTextureTransformations(
                    albedo: defaultMaterial.Albedo,
                    roughness: defaultMaterial.Reflection?.Roughness,
                    height: defaultMaterial.Height,
                    transparency: defaultMaterial.Transparency);
                break;
            case FoliageMaterial foliageMaterial:
                UpdateTextureTransformations(
                    albedo: foliageMaterial.Albedo,
                    roughness: foliageMaterial.Reflection?.Roughness,
                    height: foliageMaterial.Height,
                    transparency: foliageMaterial.Transparency);
                break;
            case GrassMaterial grassMaterial:
                UpdateTextureTransformations(
                    albedo: grassMaterial.Albedo,
                    roughness: grassMaterial.Reflection?.Roughness,
                    height: grassMaterial.Height,
                    transparency: null);
                break;
            case SelfIlluminatedMaterial selfIlluminatedMaterial:
                UpdateTextureTransformations(
                    albedo: selfIlluminatedMaterial.Albedo,
                    roughness: selfIlluminatedMaterial.Reflection?.Roughness,
                    height: selfIlluminatedMaterial.Height,
                    transparency: selfIlluminatedMaterial.Transparency);
                break;
        }
    }

    private void UpdateTextureTransformations(
        AlbedoSettings albedo, 
        RoughnessSettings roughness,
        HeightSettings height,
        TransparencySettings transparency)
    {
        // Without a textured albedo whose transformation is explicit there is no reference matrix,
        // so nothing is changed; a null albedo or a null texture also fails this pattern.
        if (albedo is not TextureAlbedoSettings { Texture.Transformation: ExplicitTransformation t })
        {
            return;
        }

        var parentMat = (dmat3)t;

        if (roughness is TextureRoughnessSettings tr)
        {
            UpdateTextureTransformation(tr.RoughnessTexture, parentMat);
        }

        // Height kinds other than these four are left untouched.
        switch (height)
        {
            case BumpHeightSettings bh:
                UpdateTextureTransformation(bh.BumpTexture, parentMat);
                break;
            case NormalHeightSettings nh:
                UpdateTextureTransformation(nh.NormalTexture, parentMat);
                break;
            case DisplacementHeightSettings dh:
                UpdateTextureTransformation(dh.DisplacementTexture, parentMat);
                break;
            case UnspecifiedHeightSettings uh:
                UpdateTextureTransformation(uh.Texture, parentMat);
                break;
        }

        switch (transparency)
        {
            case MaskTextureTransparencySettings mt:
                UpdateTextureTransformation(mt.MaskTexture, parentMat);
                break;
            case TransparencyTextureTransparencySettings tt:
                UpdateTextureTransformation(tt.TransparencyTexture, parentMat);
                break;
        }
    }

    /// <summary>
    /// The texture must not be null. Its transformation is replaced only when it is explicit and
    /// equal to the parent's, while implicit or differing ones stay as they are.
    /// </summary>
    public static void UpdateTextureTransformation(Texture texture, dmat3 parentTransformation)
    {
        if (texture.Transformation is ExplicitTransformation textureTransformation 
            && AreEqual((dmat3)textureTransformation, parentTransformation))
        {
            texture.Transformation = new ImplicitTransformation();
        }
    }

    private static bool AreEqual(dmat3 mat1, dmat3 mat2)
    {
        // Compares all flattened matrix entries with an absolute tolerance of 0.001: entries of
        // 2.0 and 2.0005 count as equal, while 2.0 and 2.002 do not.
        double[] state1 = mat1.Values1D;
        double[] state2 = mat2.Values1D;
        for (int i = 0; i < state1.Length; i++)
            if (Math.Abs(state1[i] - state2[i]) > 0.001)
                return false;
        return true;
    }
}
