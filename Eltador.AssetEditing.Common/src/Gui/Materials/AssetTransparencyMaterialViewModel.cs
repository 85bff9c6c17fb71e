/*
 * Copies transparency settings between an ExchangeableMaterial and the editor view model, in both
 * directions. Loading writes SerializedValue properties from the material, and updating writes
 * ActiveValue properties back. The mask texture is handled by AssetTextureSlotLoader, working on
 * the same slot that the base class was built with.
 */
using System.Windows.Media;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.FileFormats.ExchangeableMaterials;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
  public class AssetTransparencyMaterialViewModel : TransparencyMaterialViewModel, IAssetMaterialViewModel
  {
    private readonly MaskTextureSlot _maskTextureModel;
    private readonly AssetTextureSlotLoader _textureSlotLoader;

    public AssetTransparencyMaterialViewModel(MaskTextureSlot maskTextureModel, AssetTextureSlotLoader textureSlotLoader)
      : base(maskTextureModel)
    {
      _maskTextureModel = maskTextureModel;
      _textureSlotLoader = textureSlotLoader;
    }

    /// <summary>
    /// Only opacity strictly below 1 counts as transparent: 0.999 is transparent, 1.0 is not.
    /// </summary>
    public static bool MaterialHasTransparency(ExchangeableMaterial material)
    {
      return material.Opacity < 1.0f;
    }

    /// <summary>
    /// Tint applies only to transparent materials that do not self-illuminate. Opacity 0.5 with
    /// self-illumination gives false.
    /// </summary>
    public static bool MaterialUsesTintForTransparency(ExchangeableMaterial material)
    {
      bool hasTransparency = MaterialHasTransparency(material);
      bool selfIlluminates = AssetIlluminationMaterialViewModel.MaterialHasSelfIllumination(material);
      return hasTransparency && !selfIlluminates;
    }
    
    public void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
    {
      bool materialHasTransparency = MaterialHasTransparency(exchangeableMaterial);
      bool materialUsesTint = MaterialUsesTintForTransparency(exchangeableMaterial);

      HasTransparency.SerializedValue = materialHasTransparency;
      // Opaque materials load an opacity of 0 rather than their stored value.
      Opacity.SerializedValue = materialHasTransparency ? exchangeableMaterial.Opacity : 0.0f;
      // White is set first, so a missing tint, a tint without exactly three components, or a
      // material that doesn't use tint all leave white instead of an earlier color.
      TintColor.SerializedValue = Colors.White;

      if (exchangeableMaterial.TintColor?.Length == 3 && materialUsesTint)
        TintColor.SerializedValue = Color.FromScRgb(1.0f, exchangeableMaterial.TintColor[0],
          exchangeableMaterial.TintColor[1], exchangeableMaterial.TintColor[2]);

      IndexOfRefraction.SerializedValue = exchangeableMaterial.Refraction;
      IsSolidGlass.SerializedValue = exchangeableMaterial.IsSolidGlass;

      _textureSlotLoader.LoadFromExchangeableMaterialTexture(_maskTextureModel, exchangeableMaterial);
    }

    public void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
    {
      // Opacity defaults to 1, so with transparency off the exported material is opaque and its
      // TintColor is left as it was.
      exchangeableMaterial.Opacity = 1.0f;
      
      if (HasTransparency.ActiveValue)
      {
        exchangeableMaterial.TintColor = new[]
        {
          TintColor.ActiveValue.ScR,
          TintColor.ActiveValue.ScG,
          TintColor.ActiveValue.ScB,
        };

        exchangeableMaterial.Opacity = (float)Opacity.ActiveValue;
      }

      exchangeableMaterial.Refraction = (float)IndexOfRefraction.ActiveValue;
      exchangeableMaterial.IsSolidGlass = IsSolidGlass.ActiveValue;

      // When the slot yields no texture, MaskTexture is cleared instead of keeping an old
      // reference.
      if (_textureSlotLoader.TryGetExchangeableMaterialTextureFromSlot(_maskTextureModel, out var exchangeableMaskTexture))
        exchangeableMaterial.MaskTexture = exchangeableMaskTexture;
      else
        exchangeableMaterial.MaskTexture = null;
    }
  }
}
