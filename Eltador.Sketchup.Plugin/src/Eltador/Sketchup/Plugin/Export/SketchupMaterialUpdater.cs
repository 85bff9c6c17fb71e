/*
 * Converts a Material into a SketchUp material. The creator first turns the data into a serialized
 * form and an optional preview texture source. The native material's opacity, color, texture and
 * texture size are then set from that form, and the form is written onto the material as
 * attributes. Several branches write computed sizes and texture sources back into the serialized
 * form, so the attribute write must come after the native update.
 */
using System;
using System.IO;
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.UnitConversion;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupMaterialUpdater : ISketchupMaterialUpdater
    {
        private readonly SerializedMaterialAttributeSerializer _materialAttributeSerializer;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly SerializedMaterialCreator _serializedMaterialCreator;

        public SketchupMaterialUpdater(SerializedMaterialAttributeSerializer materialAttributeSerializer, IFileSystemProvider fileSystemProvider, SerializedMaterialCreator serializedMaterialCreator)
        {
            _materialAttributeSerializer = materialAttributeSerializer;
            _fileSystemProvider = fileSystemProvider;
            _serializedMaterialCreator = serializedMaterialCreator;
        }

        /// <summary>
        /// When the creator returns no preview source and a diffuse texture exists, neither pattern
        /// in UpdateNativeMaterial matches, so control reaches its final branch.
        /// </summary>
        public void UpdateMaterial(IMaterial material, Material data)
        {
            (SerializedMaterial custom, TextureSource? pluginPreviewTexture) = _serializedMaterialCreator.CreateSerializedMaterial(data);

            UpdateNativeMaterial(material, custom, pluginPreviewTexture);
            // Must run after UpdateNativeMaterial, which may fill in the diffuse width and height
            // and switch texture sources to SKETCHUP; writing first would store stale values.
            _materialAttributeSerializer.WriteTo(custom, material);
        }

        private void UpdateNativeMaterial(IMaterial material, SerializedMaterial custom, TextureSource? videoThumbnailTexture)
        {
            // Opacity is applied before any branch, so it is set even when the early return below
            // leaves the texture alone.
            material.Alpha = custom.Opacity;

            if (custom.DiffuseTexture == null)
            {
                // The match is case-insensitive anywhere in the file name; with no current texture
                // the lifted comparison null > -1 is false, so the flat color is applied.
                if (Path.GetFileName(material.Texture?.FileName)?.IndexOf("water", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    // Don't wipe out maps/textures from imported SKP materials if UpdateMaterial was triggered because
                    // of bump map or reflection changes
                    return;
                }

                // For the WATER type the water parameters are assumed to be present.
                var color = custom.Type == SerializedMaterialType.WATER ?
                    custom.WaterParameters!.WaterColor :
                    custom.DiffuseColor;

                // Clearing the texture first leaves the flat color as the only diffuse source;
                // alpha is fixed at 255 because transparency is carried by Alpha above.
                material.SetTexture(null);
                material.Color = new(color.R, color.G, color.B, 255);
            }
            else if (videoThumbnailTexture is FilepathTextureSource pluginPreviewFilePath)
            {
                // The preview file replaces any existing texture, and the size calls below rely on
                // SetTexture having attached one.
                material.SetTexture(pluginPreviewFilePath.Filepath);

                if (custom.DiffuseTexture.UseExplicitTransformation)
                {
                    material.Texture!.SetSize(custom.DiffuseTexture.Width, custom.DiffuseTexture.Height);
                }
                else
                {
                    (double width, double height) = GetDefaultPhysicalSizeInMeters(pluginPreviewFilePath.Filepath);
                    // Without an explicit transformation the size is read from the image file and
                    // stored back, keeping the serialized attributes in step with the native
                    // texture.
                    material.Texture!.SetSize(width, height);

                    custom.DiffuseTexture.Width = width;
                    custom.DiffuseTexture.Height = height;
                }
            }
            else if (videoThumbnailTexture is BitmapTextureSource)
            {
                // The bitmap source is not applied here; only the material's existing texture is
                // resized.
                if (custom.DiffuseTexture.UseExplicitTransformation)
                {
                    material.Texture!.SetSize(custom.DiffuseTexture.Width, custom.DiffuseTexture.Height);
                }
                else
                {
                    if (material.Texture is ITexture texture)
                    {
                        (double width, double height) = GetDefaultPhysicalSizeInMeters(texture);
                        texture.SetSize(width, height);
                    }
                }
            }
            else
            {
                // An absolute-path texture is loaded from the file once, and its serialized source
                // is switched to SKETCHUP; the attribute write in UpdateMaterial then persists
                // that switch.
                if (custom.DiffuseTexture.Source == SerializedTextureSource.TEXTURE_PATH_ABSOLUTE)
                {
                    material.SetTexture(custom.DiffuseTexture.Filepath);
                    custom.DiffuseTexture.Source = SerializedTextureSource.SKETCHUP;

                    // Ensure that raytracing still applies textures that were previously indirectly converted by rasterizer into the art library.
                    // If Rhino, SU etc. export converts these types of textures into the art library and the user moves the models to a machine where the same ApexCache doesn't exist,
                    // Ensure that we still render the texture.
                    if (custom.MaskTexture?.Filepath == custom.DiffuseTexture.Filepath)
                    {
                        custom.MaskTexture.Source = SerializedTextureSource.SKETCHUP;
                    }

                    // The bump and mask textures are switched only when their path equals the
                    // diffuse path exactly.
                    if (custom.BumpTexture?.Filepath == custom.DiffuseTexture.Filepath)
                    {
                        custom.BumpTexture.Source = SerializedTextureSource.SKETCHUP;
                    }

                    if (custom.DiffuseTexture.UseExplicitTransformation)
                    {
                        material.Texture!.SetSize(custom.DiffuseTexture.Width, custom.DiffuseTexture.Height);
                    }
                    else
                    {
                        (double width, double height) = GetDefaultPhysicalSizeInMeters(custom.DiffuseTexture.Filepath);
                        material.Texture!.SetSize(width, height);

                        custom.DiffuseTexture.Width = width;
                        custom.DiffuseTexture.Height = height;
                    }
                }
                else
                {
                    // Textures already held by SketchUp keep their image; only their size is set,
                    // from the explicit values or from the pixel dimensions.
                    if (custom.DiffuseTexture.UseExplicitTransformation)
                    {
                        material.Texture!.SetSize(custom.DiffuseTexture.Width, custom.DiffuseTexture.Height);
                    }
                    else
                    {
                        if (material.Texture is ITexture texture)
                        {
                            (double width, double height) = GetDefaultPhysicalSizeInMeters(texture);
                            texture.SetSize(width, height);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: a 1920 × 960 pixel image gives 20 × 10 inches, that is 0.508 × 0.254 meters.
        /// </summary>
        private (double width, double height) GetDefaultPhysicalSizeInMeters(ITexture texture)
        {
            // Rhino & Sollavex encodes texture physical size directly into DPI, SketchUp only embeds an approximation into its API - we thus assume a DPI of 96 so that we don't create misleading
            // material textures offsets that end up differing from the texture's actual physical size on the viewport.
            double width = LengthUnitConverter.InchToMeter(texture.ImageWidth / 96d);
            double height = LengthUnitConverter.InchToMeter(texture.ImageHeight / 96d);

            return (width, height);
        }

        /// <summary>
        /// Unlike the ITexture overload, this opens the image file and lets BitmapTools derive the
        /// size from the loaded image; the stream is disposed when the method returns.
        /// </summary>
        private (double width, double height) GetDefaultPhysicalSizeInMeters(string filepath)
        {
            using var file = _fileSystemProvider.OpenRead(filepath);
            var image = BitmapTools.Load(file);

            return BitmapTools.GetPhysicalSizeInMeters(image);
        }
    }
}
