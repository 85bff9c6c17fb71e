/*
 * Copies one texture slot to and from an ExchangeableMaterial texture. The slot type chooses which
 * of four material textures is read: diffuse, mask, bump or roughness. Brightness is a fraction in
 * the material and a percentage in the slot. The slot's width, height and rotation are decomposed
 * from, or rebuilt into, a nine-value 3x3 transformation.
 */
using System;
using System.Linq;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.Materials.Textures;
using GlmSharp;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    public class AssetTextureSlotLoader
    {
        public void LoadFromExchangeableMaterialTexture(TextureSlotBase textureSlot, ExchangeableMaterial exchangeableMaterial)
        {
            // The slot is cleared first, so a material without this texture leaves it empty
            // instead of showing the previous one.
            textureSlot.RemoveTexture();

            // An unsupported slot type throws ArgumentException here, after the slot was cleared
            // and before loading begins.
            var exchangeableMaterialTexture = GetTextureBySlotType(exchangeableMaterial, textureSlot.SlotType);
            if (string.IsNullOrEmpty(exchangeableMaterialTexture?.File))
            {
                // file is not defined, therefore we keep the texture slot empty
                return;
            }

            try
            {
                // BeginLoading and EndLoading bracket the assignments, and the finally block ends
                // loading even if one of them throws.
                textureSlot.BeginLoading();
                textureSlot.SetTexture(exchangeableMaterialTexture.File, false);
                // A stored brightness of 0.75 shows as 75 in the slot.
                textureSlot.Brightness.SerializedValue = exchangeableMaterialTexture.Brightness * 100;
                textureSlot.IsInverted.SerializedValue = exchangeableMaterialTexture.IsInverted;

                // Only a transformation of exactly nine values is applied; a null or differently
                // sized array leaves width, height, rotation and the explicit-transformation flag
                // untouched.
                if (exchangeableMaterialTexture.Transformation?.Length == 9)
                {
                    var transformationValues = exchangeableMaterialTexture.Transformation;
                    var transformation = new mat3(transformationValues[0], transformationValues[1],
                        transformationValues[2], transformationValues[3], transformationValues[4],
                        transformationValues[5], transformationValues[6], transformationValues[7],
                        transformationValues[8]);
                    // The float matrix is widened to double before being split into width, height
                    // and rotation.
                    var affineComponents = TextureTransformationHelper.DecomposeTransformation((dmat3)transformation);
                    textureSlot.Width = affineComponents.Width;
                    textureSlot.Height = affineComponents.Height;
                    textureSlot.Rotation = affineComponents.RotationAngle;
                    // An identity matrix turns explicit transformation off, and any other matrix
                    // turns it on.
                    textureSlot.UseExplicitTransformation.ActiveValue = transformation != mat3.Identity;
                }
            }
            finally
            {
                textureSlot.EndLoading();
            }
        }

        private ExchangeableMaterialTexture GetTextureBySlotType(ExchangeableMaterial exchangeableMateria,
            TextureSlotType slotType)
        {
            switch (slotType)
            {
                case TextureSlotType.Albedo:
                    return exchangeableMateria.DiffuseTexture;
                case TextureSlotType.Mask:
                    return exchangeableMateria.MaskTexture;
                case TextureSlotType.Bump:
                    return exchangeableMateria.BumpTexture;
                case TextureSlotType.Roughness:
                    return exchangeableMateria.RoughnessTexture;
                default:
                    throw new ArgumentException($"Not supported texture slot type {slotType}");
            }
        }

        public bool TryGetExchangeableMaterialTextureFromSlot(TextureSlotBase textureSlot,
            out ExchangeableMaterialTexture texture)
        {
            // A disabled slot yields no texture, whatever file it holds.
            if (!textureSlot.IsEnabled.ActiveValue)
            {
                texture = null;
                return false;
            }


            // The transformation is rebuilt from width, height and rotation on every call, whether
            // or not explicit transformation is on.
            var affineTransformation = TextureTransformationHelper.GetTransformation(textureSlot.Width,
                textureSlot.Height, textureSlot.Rotation);
            // A slot brightness of 75 is stored as 0.75.
            texture = new ExchangeableMaterialTexture
            {
                File = textureSlot.FilePath,
                Brightness = (float) (textureSlot.Brightness.ActiveValue / 100.0),
                IsInverted = textureSlot.IsInverted.ActiveValue,
                Transformation = affineTransformation.ToArray()
            };
            return true;
        }
    }
}
