/*
 * Converts material data between the managed DTOs and their native layouts, using pairs of ToLocal
 * and ToNative extensions for the material record, the four-slot texture set and a single texture
 * entry. ToLocal reads UTF-16 strings from pointers and copies numbers, colours and pointers
 * across. ToNative goes the other way, wrapping each managed string in a ScopedPinnedString that
 * receives the caller's cleanup list. The marshallers' Free methods run that list after the native
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials.Textures;
using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Cad.Base.Utilities;

namespace Eltador.Archicad.ArchicadApi.Materials
{
    public static class ArchicadMaterialParameterExtensions
    {
        #region ArchicadMaterialData
        
        /// <summary>
        /// A zero Name or TextureLocation pointer makes PtrToStringUni return null, which is
        /// replaced here by an empty string. LocationHasExtension is not read back, because
        /// ToNative recomputes it. EltadorMaterialDataContainer and TextureContent stay as the
        /// native structs, so their pointers pass through unconverted.
        /// </summary>
        public static ArchicadMaterialData ToLocal(this in Marshaling.Materials.ArchicadMaterialData material) => new()
        {
            Name = Marshal.PtrToStringUni(material.Name) ?? string.Empty,
            Type = material.MType,
            Index = new LibraryMaterialIndex
            {
                Index = material.LibraryMaterialIndex
            },
            Guid = material.Guid,
            AmbientPc = material.AmbientPc,
            DiffusePc = material.DiffusePc,
            SpecularPc = material.SpecularPc,
            TranspPc = material.TranspPc,
            Shine = material.Shine,
            TranspAtt = material.TranspAtt,
            EmissionAtt = material.EmissionAtt,
            SurfaceRgb = material.SurfaceRgb,
            SpecularRgb = material.SpecularRgb,
            EmissionRgb = material.EmissionRgb,
            XSize = material.XSize,
            YSize = material.YSize,
            RotationAngle = material.RotAng,
            IsTransparentPattern = material.IsTransparentPattern.ToBool(),
            TextureLocation = Marshal.PtrToStringUni(material.TextureLocation) ?? string.Empty,
            EltadorMaterialDataContainer = material.EltadorMaterialDataContainer,
            TextureContent = material.TextureContent
        };

        /// <summary>
        /// Two ScopedPinnedString wrappers supply the Name and TextureLocation pointers, both
        /// registered with the same cleanupActions list, so the caller has to run that list after
        /// the native call.
        /// </summary>
        public static Marshaling.Materials.ArchicadMaterialData ToNative(this ArchicadMaterialData dto, IList<Action> cleanupActions)
        {
            var materialName = new ScopedPinnedString(dto.Name, cleanupActions);
            var location = new ScopedPinnedString(dto.TextureLocation, cleanupActions);

            // LocationHasExtension is derived from the texture location string through
            // PathUtilities.IsValidFileExtension rather than taken from the DTO.
            // IsTransparentPattern becomes 1 or 0, and the remaining values are copied directly.
            return new Marshaling.Materials.ArchicadMaterialData
            {
                Name = materialName.Ptr,
                MType = dto.Type,
                LibraryMaterialIndex = (int)dto.Index.Index,
                AmbientPc = dto.AmbientPc,
                DiffusePc = dto.DiffusePc,
                SpecularPc = dto.SpecularPc,
                XSize = dto.XSize,
                YSize = dto.YSize,
                TranspPc = dto.TranspPc,
                TextureLocation = location.Ptr,
                Shine = dto.Shine,
                Guid = dto.Guid,
                TranspAtt = dto.TranspAtt,
                EmissionAtt = dto.EmissionAtt,
                SurfaceRgb = dto.SurfaceRgb,
                SpecularRgb = dto.SpecularRgb,
                EmissionRgb = dto.EmissionRgb,
                RotAng = dto.RotationAngle,
                EltadorMaterialDataContainer = dto.EltadorMaterialDataContainer,
                IsTransparentPattern = dto.IsTransparentPattern ? (sbyte)1 : (sbyte)0,
                LocationHasExtension = PathUtilities.IsValidFileExtension(location.Managed) ? (sbyte)1 : (sbyte)0,
                TextureContent = dto.TextureContent
            };
        }

        #endregion

        #region EltadorMaterialTextureData

        /// <summary>
        /// Converts each of the four slots separately through the TextureData ToLocal below, so a
        /// zero Path pointer in any slot becomes an empty string.
        /// </summary>
        public static Textures.EltadorMaterialTextureData ToLocal(this in Marshaling.Materials.Textures.EltadorMaterialTextureData material) => new()
        {
            Diffuse = material.Diffuse.ToLocal(),
            Bump = material.Bump.ToLocal(),
            Roughness = material.Roughness.ToLocal(),
            Mask = material.Mask.ToLocal(),
        };

        /// <summary>
        /// All four slots share one cleanupActions list, so a single pass over it in Free covers
        /// the path wrappers of every slot.
        /// </summary>
        public static Marshaling.Materials.Textures.EltadorMaterialTextureData ToNative(this Textures.EltadorMaterialTextureData textureData,
            IList<Action> cleanupActions)
        {
            var nativeDiffuse = textureData.Diffuse.ToNative(cleanupActions);
            var nativeBump = textureData.Bump.ToNative(cleanupActions);
            var nativeRoughness = textureData.Roughness.ToNative(cleanupActions);
            var nativeMask = textureData.Mask.ToNative(cleanupActions);

            return new Marshaling.Materials.Textures.EltadorMaterialTextureData
            {
                Diffuse = nativeDiffuse,
                Bump = nativeBump,
                Roughness = nativeRoughness,
                Mask = nativeMask,
            };
        }

        #endregion
        
        #region TextureData

        /// <summary>
        /// Only Path is converted. Data and Size are copied as pointer and length, so the managed
        /// object refers to the same native buffer without copying its bytes.
        /// </summary>
        public static Eltador.Archicad.ArchicadApi.Materials.Textures.TextureData ToLocal(this in Marshaling.Materials.Textures.TextureData data)
        {
            return new()
            {
                Path = Marshal.PtrToStringUni(data.Path) ?? "",
                Data = data.Data, 
                Size = data.Size,
            };
        }
        
        /// <summary>
        /// Only the path string is wrapped. The Data pointer and Size are handed back unchanged, so
        /// whoever owns that buffer must keep it alive for the duration of the call.
        /// </summary>
        public static Marshaling.Materials.Textures.TextureData ToNative(this Textures.TextureData dto, IList<Action> cleanupActions)
        {
            var path = new ScopedPinnedString(dto.Path, cleanupActions);

            return new() 
            {
                Path = path.Ptr,
                Data = dto.Data,
                Size = dto.Size
            };
        }
        
        #endregion
    }
}
