/*
 * Links the albedo material view model to exchangeable materials in both directions.
 * LoadFromExchangeableMaterial copies diffuse color, tint color, image fade and the texture into
 * the view model's settings and slot, and UpdateExchangeableMaterial writes the active values
 * back. Colors move as scRGB float triples, and alpha is fixed at 1 on load. Texture transfer goes
 * through the shared AssetTextureSlotLoader, using the same albedo slot that was passed to the
 * base constructor.
 */
using System.Windows;
using System.Windows.Media;
using Eltador.AssetEditing.AssetConversion;
using Eltador.EltadorSettings;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.RendererApi;

namespace Eltador.ContentTooling.Common.Gui.Materials;

public class AssetAlbedoMaterialViewModel : AlbedoMaterialViewModel, IAssetMaterialViewModel
{
	private readonly AlbedoTextureSlot _albedoTextureSlot;

	private readonly AssetTextureSlotLoader _textureSlotLoader;

	/// <summary>
	/// Explicit implementation that exposes the base IsEnabled setting through the interface.
	/// </summary>
	ICurrentSingleSetting<bool> IAssetMaterialViewModel.IsEnabled => base.IsEnabled;

	public AssetAlbedoMaterialViewModel(AlbedoTextureSlot albedoTextureSlot, AssetTextureSlotLoader textureSlotLoader)
		: base(albedoTextureSlot)
	{
		_albedoTextureSlot = albedoTextureSlot;
		_textureSlotLoader = textureSlotLoader;
	}

	public void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
	{
		// Both colors are reset to white first, so a missing or wrongly sized array gives white
		// rather than leaving the previous material's color.
		base.DiffuseColor.SerializedValue = Colors.White;
		base.TintColor.SerializedValue = Colors.White;
		// Only a three-element array is used; null or any other length keeps white. For example,
		// {0.5, 0.2, 0.1} becomes scRGB A=1, R=0.5, G=0.2, B=0.1.
		if (exchangeableMaterial.DiffuseColor?.Length == 3)
		{
			base.DiffuseColor.SerializedValue = Color.FromScRgb(1f, exchangeableMaterial.DiffuseColor[0], exchangeableMaterial.DiffuseColor[1], exchangeableMaterial.DiffuseColor[2]);
		}
		if (exchangeableMaterial.TintColor?.Length == 3)
		{
			base.TintColor.SerializedValue = Color.FromScRgb(1f, exchangeableMaterial.TintColor[0], exchangeableMaterial.TintColor[1], exchangeableMaterial.TintColor[2]);
		}
		base.ImageFade.SerializedValue = exchangeableMaterial.ImageFade;
		_textureSlotLoader.LoadFromExchangeableMaterialTexture(_albedoTextureSlot, exchangeableMaterial);
	}

	public void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
	{
		// Reads ActiveValue, not SerializedValue, and drops alpha; each call writes new
		// three-element arrays, which a later load accepts again.
		exchangeableMaterial.DiffuseColor = new float[3] { base.DiffuseColor.ActiveValue.ScR, base.DiffuseColor.ActiveValue.ScG, base.DiffuseColor.ActiveValue.ScB };
		exchangeableMaterial.TintColor = new float[3] { base.TintColor.ActiveValue.ScR, base.TintColor.ActiveValue.ScG, base.TintColor.ActiveValue.ScB };
		exchangeableMaterial.ImageFade = (float)base.ImageFade.ActiveValue;
		if (_textureSlotLoader.TryGetExchangeableMaterialTextureFromSlot(_albedoTextureSlot, out var materialTexture))
		{
			exchangeableMaterial.DiffuseTexture = materialTexture;
		}
		else
		{
			// Clears any earlier diffuse texture, so an emptied slot is carried into the material.
			exchangeableMaterial.DiffuseTexture = null;
		}
	}
}
