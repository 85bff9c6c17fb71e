/*
 * Translates an appearance asset into the renderer's material and texture parameter structs, with
 * one method each for generic, painted and metal appearances. Each method first seeds fixed
 * defaults such as metallic and roughness. It then reads properties through the ElementAccessor
 * indexer and overwrites fields only where a value comes back. Every method ends with
 * ApplyTintColor, after all other writes to the material parameters. Static helpers map enum
 * choices to roughness or base colour and return null for unmapped cases, so each caller picks its
 * own fallback.
 */
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;

namespace App
{
  public partial class MaterialConverter
  {
    /// <summary>
    /// Generic material
    /// </summary>
    /// <param name="document">Document</param>
    /// <param name="material">Material</param>
    /// <param name="materialParameter"><see cref="MaterialParameter"/> will be modified</param>
    /// <param name="textureParameter"><see cref="TextureParams"/> will be modified</param>
    private void ApplyGenericMaterial
      (
        Document document,
        AppearanceAsset material,
        ref MaterialParameter materialParameter,
        ref TextureParams textureParameter
      )
    {
      // These are starting values; specular keeps 0.4 unless ApplyTintColor changes it, while
      // roughness is reassigned further down.
      materialParameter.roughness = 0.8f;
      materialParameter.specular = 0.4f;

      ReadOptional<EdgeMode>
      (
        ((ElementAccessor) material)[EmbeddedStrings.GetString(18549)]
      );

      var diffuseNode = ((ElementAccessor) material)[EmbeddedStrings.GetString(18580)];
      var hasDiffuseColor = TryReadColor
      (
        diffuseNode,
        ref materialParameter.diffuseColorR,
        ref materialParameter.diffuseColorG,
        ref materialParameter.diffuseColorB
      );

      // The same property node that supplied the diffuse colour is handed to the texture slot, so
      // the colour and the texture come from one node.
      var hasDiffuseTexture = TryApplyTextureSlot
      (
        document,
        diffuseNode,
        ref textureParameter.DiffuseTexture
      );
      // When a diffuse texture is applied, imageFade is set to 1; otherwise imageFade keeps
      // whatever value the caller passed in.
      if (hasDiffuseTexture)
      {
        materialParameter.imageFade = 1.0f;
      }

      var finish = ReadOptional<MapChannel>
      (
        ((ElementAccessor) material)[EmbeddedStrings.GetString(18613)]
      );
      // Polished gives 0, Satin gives 0.8 and Matte gives 1; a missing or unlisted finish falls
      // back to 1.
      materialParameter.roughness = ToRoughness(finish) ?? 1f;

      // A null result counts as false, so the bump texture and bump amount are read only when the
      // flag is explicitly true.
      if (ReadBool(((ElementAccessor) material)[EmbeddedStrings.GetString(18658)]) ?? false)
      {
        //Bump texture is active
        var hasBumpTexture = TryApplyTextureSlot
        (
          document,
          ((ElementAccessor) material)[EmbeddedStrings.GetString(18695)],
          ref textureParameter.BumpTexture
        );

        // If the bump amount is missing, it becomes 0 rather than keeping any earlier value.
        materialParameter.bumpAmount =
          ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(18740)]) ?? 0f;
      }

      ApplyTintColor(material, ref materialParameter);
    }

    /// <summary>
    /// Returns null both for a null finish and for any enum value not listed, so the caller's ??
    /// supplies the fallback.
    /// </summary>
    private static float? ToRoughness(MapChannel? finish)
    {
      switch (finish)
      {
        case MapChannel.Polished:
          return 0f;
        case MapChannel.Satin:
          return 0.8f;
        case MapChannel.Matte:
          return 1f;
      }

      return null;
    }

    /// <summary>
    /// Paint material
    /// </summary>
    /// <param name="document">Document</param>
    /// <param name="material">Material</param>
    /// <param name="materialParameter"><see cref="MaterialParameter"/> will be modified</param>
    /// <param name="textureParameter"><see cref="TextureParams"/> will be modified</param>
    private void ApplyPaintedMaterial
      (
        Document document,
        AppearanceAsset material,
        ref MaterialParameter materialParameter,
        ref TextureParams textureParameter
      )
    {
      // A paint appearance starts slightly metallic and fully smooth, and nothing later in this
      // method changes either value before ApplyTintColor.
      materialParameter.metallic = 0.1f;
      materialParameter.roughness = 0.0f;

      var colorNode = ((ElementAccessor) material)[EmbeddedStrings.GetString(18791)];
      TryReadColor
      (
        colorNode,
        ref materialParameter.diffuseColorR,
        ref materialParameter.diffuseColorG,
        ref materialParameter.diffuseColorB
      );
      // This follows the generic rule: a texture on the colour node sets imageFade to 1.
      if (TryApplyTextureSlot(
        document,
        colorNode,
        ref textureParameter.DiffuseTexture))
      {
        materialParameter.imageFade = 1.0f;
      }

      var glossiness = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(18840)]);

      var hasHighlight = ReadBool(((ElementAccessor) material)[EmbeddedStrings.GetString(18909)]);
      float highlightR, highlightG, highlightB;
      // A null flag counts as false, so the highlight colour and amount are read only when the
      // flag is present and true.
      if (hasHighlight ?? false)
      {
        highlightR = 0f;
        highlightG = 0f;
        highlightB = 0f;
        var hasHighlightColor = TryReadColor
        (
          ((ElementAccessor) material)[EmbeddedStrings.GetString(18950)],
          ref highlightR, ref highlightG, ref highlightB
        );

        var highlightAmount = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19003)]);
      }

      var previewScale = ReadOptional<PreviewScale>
      (
        ((ElementAccessor) material)[EmbeddedStrings.GetString(19054)]
      );
      // An absent preview scale maps to 0, which skips both of the following blocks.
      var scaleValue = previewScale.HasValue ? (int) previewScale.Value : 0;
      float scaleR, scaleG, scaleB;
      // For example, a scale whose integer value is 2 enters this block and the next one, a value
      // of 1 enters only the next one, and an absent scale enters neither.
      if (scaleValue == 2)
      {
        scaleR = 0f;
        scaleG = 0f;
        scaleB = 0f;
        var hasScaleColor = TryReadColor
        (
          ((ElementAccessor) material)[EmbeddedStrings.GetString(19093)],
          ref scaleR, ref scaleG, ref scaleB
        );

        var scaleAmount = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19144)]);
      }

      if (scaleValue != 0)
      {
        ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19191)]);
      }

      var displayMode = ReadOptional<DisplayMode>
      (
        ((ElementAccessor) material)[EmbeddedStrings.GetString(19244)]
      );
      // Comparing a nullable enum with a constant is false when the value is null, so an absent
      // display mode skips these reads.
      if (displayMode == DisplayMode.Enabled)
      {
        var firstAmount = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19287)]);
        var secondAmount = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19344)]);
      }

      var opacitySource = ReadOptional<OpacitySource>
      (
        ((ElementAccessor) material)[EmbeddedStrings.GetString(19403)]
      );
      // An absent opacity source fails this comparison in the same way.
      if (opacitySource == OpacitySource.Visible)
      {
        ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19444)]);
      }

      ApplyTintColor(material, ref materialParameter);
    }

    /// <summary>
    /// Metal material
    /// </summary>
    /// <param name="document">Document</param>
    /// <param name="material">Material</param>
    /// <param name="materialParameter"><see cref="MaterialParameter"/> will be modified</param>
    /// <param name="textureParameter"><see cref="TextureParams"/> will be modified</param>
    private void ApplyMetalMaterial3
      (
        Document document,
        AppearanceAsset material,
        ref MaterialParameter materialParameter,
        ref TextureParams textureParameter
      )
    {
      // Metals start fully metallic with roughness 0.75, and that roughness survives for any class
      // the reflection switch below does not list.
      materialParameter.metallic = 1f;
      materialParameter.roughness = 0.75f;
      var materialClass = ReadOptional<MaterialClass>
      (
        ((ElementAccessor) material)[EmbeddedStrings.GetString(19507)]
      );

      // An explicit None class takes the colour from the asset itself; when the class is absent
      // altogether, neither branch runs and the diffuse colour stays untouched.
      if (materialClass == MaterialClass.None)
      {
        var hasColorDefined = TryReadColor(
          ((ElementAccessor) material)[EmbeddedStrings.GetString(19528)],
          ref materialParameter.diffuseColorR,
          ref materialParameter.diffuseColorG,
          ref materialParameter.diffuseColorB
        );
      }
      else if (materialClass.HasValue)
      {
        // A class that ToBaseColor does not map falls back to a light grey of 0.957 in each
        // channel.
        var vecVal = ToBaseColor(materialClass.Value) ?? new vec3(0.957f, 0.957f, 0.957f);
        materialParameter.diffuseColorR = vecVal.r;
        materialParameter.diffuseColorG = vecVal.g;
        materialParameter.diffuseColorB = vecVal.b;
      }

      switch (materialClass)
      {
        case MaterialClass.Copper:
        case MaterialClass.Bronze:
          {
            var patina = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19551)]);
          }
          break;
      }

      // Steel and None are not in this list, so they keep roughness 0.75; for example, Copper with
      // Medium reflection gets 0.5.
      switch (materialClass)
      {
        case MaterialClass.Silver:
        case MaterialClass.Gray:
        case MaterialClass.Copper:
        case MaterialClass.Gold:
        case MaterialClass.Bronze:
        case MaterialClass.White:
          {
            var reflectionMode = ReadOptional<ReflectionMode>
            (
              ((ElementAccessor) material)[EmbeddedStrings.GetString(19576)]
            );
            // An unmapped or absent reflection mode yields null, which keeps the current
            // roughness.
            materialParameter.roughness =
              ToRoughness(reflectionMode) ?? materialParameter.roughness;
          }
          break;
      }

      // An absent bump mode is replaced with the enum's default value, so the checks below never
      // see null.
      var bumpMode =
        ReadOptional<BumpMode2>
        (
          ((ElementAccessor) material)[EmbeddedStrings.GetString(19601)]
        ) ?? default(BumpMode2);

      if (bumpMode == BumpMode2.Bump)
      {
        var hasBumpTexture = TryApplyTextureSlot(
          document,
          ((ElementAccessor) material)[EmbeddedStrings.GetString(19628)],
          ref textureParameter.BumpTexture);
      }

      // The bump amount is written for any mode other than the default, and it becomes 0 when the
      // amount is missing.
      if (bumpMode != default(BumpMode2))
      {
        materialParameter.bumpAmount =
          ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19669)]) ?? 0f;
      }

      if (bumpMode == BumpMode2.Normal || bumpMode == BumpMode2.Height || bumpMode == BumpMode2.Displacement)
      {
        var bumpScale = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19710)]);
      }

      var materialGroup =
        ReadOptional<MaterialGroup>
        (
          ((ElementAccessor) material)[EmbeddedStrings.GetString(19749)]
        ) ?? default(MaterialGroup);

      // This is an inclusive integer range check on the group value, from 1 through 6.
      if ((int) materialGroup >= 1 && (int) materialGroup <= 6)
      {
        ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19786)]);
        var groupAmount = ReadFloat(((ElementAccessor) material)[EmbeddedStrings.GetString(19833)]);
      }

      // Only the Alpha group writes into the mask texture slot.
      if (materialGroup == MaterialGroup.Alpha)
      {
        TryApplyTextureSlot(
          document,
          ((ElementAccessor) material)[EmbeddedStrings.GetString(19884)],
          ref textureParameter.MaskTexture);
      }

      ApplyTintColor(material, ref materialParameter);
    }

    /// <summary>
    /// A single-argument vec3 sets all three components to that value, so Gray becomes 0.55, 0.55,
    /// 0.55.
    /// </summary>
    private static vec3? ToBaseColor(MaterialClass materialClass)
    {
      switch (materialClass)
      {
        case MaterialClass.Silver:
          return new vec3(0.913f, 0.921f, 0.925f);
        case MaterialClass.None:
          return null;
        case MaterialClass.Gray:
          return new vec3(0.55f);
        case MaterialClass.Copper:
          return new vec3(0.955f, 0.637f, 0.538f);
        case MaterialClass.Gold:
          return new vec3(0.86f, 0.86f, 0.5f);
        case MaterialClass.Bronze:
          return new vec3(0.72f, 0.6f, 0.52f);
        case MaterialClass.White:
          return new vec3(0.9f);
        case MaterialClass.Steel:
          return new vec3(0.647f, 0.678f, 0.694f);
        // Unlisted classes return null, and ApplyMetalMaterial3 then uses its 0.957 grey fallback.
        default:
          return null;
      }
    }

    /// <summary>
    /// Roughness rises from Smooth at 0 to Rough at 0.8; a null or unlisted mode returns null so
    /// the caller keeps its own value.
    /// </summary>
    private static float? ToRoughness(ReflectionMode? reflectionMode)
    {
      switch (reflectionMode)
      {
        case ReflectionMode.Smooth:
          return 0f;
        case ReflectionMode.Soft:
          return 0.2f;
        case ReflectionMode.Medium:
          return 0.5f;
        case ReflectionMode.Rough:
          return 0.8f;
      }

      return null;
    }
  }
}
