/*
 * Builds an ExportedMaterial from a CAD material by feeding its setting groups into a fresh
 * IExportMaterialCreator from the factory, then naming it and creating the result. Materials that
 * are already ExportedMaterial are returned as is, and no creator is made for them. Each type test
 * is an independent if, so an object that matches several tests gets every matching block applied
 * in source order. DefaultMaterial and SelfIlluminatedMaterial set no type on the creator. SetName
 * and CreateExportMaterial run for every material that is not already exported, including one that
 * matches no test.
 */
using System;
using Eltador.Cad.Materials;

namespace Eltador.Materials
{
   public class CadMaterialConverter
   {
      #region Fields

      /// <summary>
      /// The factory is invoked once for each conversion that needs a creator.
      /// </summary>
      private readonly Func<IExportMaterialCreator> _exportMaterialCreatorFactory;

      #endregion

      #region Constructor

      public CadMaterialConverter(Func<IExportMaterialCreator> exportMaterialCreatorFactory)
      {
         _exportMaterialCreatorFactory = exportMaterialCreatorFactory;
      }

      #endregion

      #region Methods

      public ExportedMaterial Convert(Cad.Materials.Material material)
      {
         if (material is ExportedMaterial exportedMaterial)
         {
            return exportedMaterial;
         }

         // The creator is requested only after the pass-through check, so already exported
         // materials never invoke the factory.
         var exportMaterialCreator = _exportMaterialCreatorFactory.Invoke();

         if (material is DefaultMaterial defaultMaterial)
         {
            exportMaterialCreator.ApplyAlbedoSettings(defaultMaterial.Albedo);
            // Default and clearcoat materials apply the full reflection settings, while grass,
            // foliage, carpet and self-illuminated materials apply the basic ones.
            exportMaterialCreator.ApplyFullReflectionSettings(defaultMaterial.Reflection);
            exportMaterialCreator.ApplyHeightSettings(defaultMaterial.Height);

            exportMaterialCreator.ApplyTransparencySettings(defaultMaterial.Transparency);
         }

         if (material is GrassMaterial grassMaterial)
         {
            exportMaterialCreator.SetTypeToGrass();
            exportMaterialCreator.ApplyAlbedoSettings(grassMaterial.Albedo);
            exportMaterialCreator.ApplyBasicReflectionSettings(grassMaterial.Reflection);
            exportMaterialCreator.ApplyHeightSettings(grassMaterial.Height);
            exportMaterialCreator.ApplyStrawSettings(grassMaterial.Straw);
         }

         if (material is WaterMaterial water)
         {
            exportMaterialCreator.SetTypeToWater();
            // Water hands over the whole material instead of separate setting groups.
            exportMaterialCreator.ApplyWaterSettings(water);
         }

         if (material is FoliageMaterial foliageMaterial)
         {
            exportMaterialCreator.SetTypeToFoliage();
            exportMaterialCreator.ApplyAlbedoSettings(foliageMaterial.Albedo);
            exportMaterialCreator.ApplyHeightSettings(foliageMaterial.Height);
            exportMaterialCreator.ApplyBasicReflectionSettings(foliageMaterial.Reflection);
            // Foliage and self-illuminated materials use mask-texture transparency, whereas the
            // default material uses ApplyTransparencySettings.
            exportMaterialCreator.ApplyMaskTextureTransparencySettings(foliageMaterial.Transparency);
         }

         if (material is ClearcoatMaterial clearCoatMaterial)
         {
            exportMaterialCreator.SetTypeToClearcoat();
            exportMaterialCreator.ApplyAlbedoSettings(clearCoatMaterial.Albedo);
            exportMaterialCreator.ApplyHeightSettings(clearCoatMaterial.Height);
            exportMaterialCreator.ApplyFullReflectionSettings(clearCoatMaterial.Reflection);
         }

         if (material is CarpetMaterial carpetMaterial)
         {
            exportMaterialCreator.SetTypeToCarpet();
            exportMaterialCreator.ApplyAlbedoSettings(carpetMaterial.Albedo);
            exportMaterialCreator.ApplyBasicReflectionSettings(carpetMaterial.Reflection);
            exportMaterialCreator.ApplyHeightSettings(carpetMaterial.Height);
            exportMaterialCreator.ApplyStrawSettings(carpetMaterial.Straw);
         }

         if (material is SelfIlluminatedMaterial selfIlluminatedMaterial)
         {
            exportMaterialCreator.ApplyAlbedoSettings(selfIlluminatedMaterial.Albedo);
            exportMaterialCreator.ApplyHeightSettings(selfIlluminatedMaterial.Height);
            exportMaterialCreator.ApplyMaskTextureTransparencySettings(selfIlluminatedMaterial.Transparency);
            exportMaterialCreator.ApplyBasicReflectionSettings(selfIlluminatedMaterial.Reflection);
            exportMaterialCreator.ApplyIlluminationSettings(selfIlluminatedMaterial.Illumination);
         }

         // The name is set after all type-specific settings, on every path that reaches this
         // point.
         exportMaterialCreator.SetName(material.Name);

         return exportMaterialCreator.CreateExportMaterial();
      }

      #endregion
   }
}
