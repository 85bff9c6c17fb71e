/*
 * Builds an ExportedMaterial step by step. Apply calls take settings objects, five SetTypeTo calls
 * set the material type, SetName sets its name, and CreateExportMaterial returns the built result.
 */
using Eltador.Cad.Materials;

namespace Eltador.Materials
{
    public interface IExportMaterialCreator
    {
        void ApplyAlbedoSettings(AlbedoSettings defaultMaterialAlbedo);

        void ApplyHeightSettings(HeightSettings heightSettings);

        void ApplyFullReflectionSettings(FullReflectionSettings fullReflectionSettings);

        void ApplyBasicReflectionSettings(BasicReflectionSettings basicReflectionSettings);

        void ApplyTransparencySettings(TransparencySettings transparencySettings);

        void ApplyMaskTextureTransparencySettings(MaskTextureTransparencySettings maskTextureTransparencySettings);

        void ApplyStrawSettings(StrawSettings strawSettings);

        /// <summary>
        /// Unlike the other Apply calls, this one takes a WaterMaterial rather than a settings
        /// object.
        /// </summary>
        void ApplyWaterSettings(WaterMaterial waterMaterial);

        void ApplyIlluminationSettings(IlluminationSettings illuminationSettings);

        void SetTypeToGrass();

        void SetTypeToCarpet();

        void SetTypeToWater();

        void SetTypeToFoliage();

        void SetTypeToClearcoat();

        void SetName(string name);

        ExportedMaterial CreateExportMaterial();
    }
}
