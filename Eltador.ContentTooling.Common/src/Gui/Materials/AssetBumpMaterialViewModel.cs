/*
 * Links the bump material view model to exchangeable materials, moving the texture, the bump map
 * type and a single amount value. On load, that one amount fills both BumpAmount and
 * NormalMapIntensity. On save, the slot's map kind decides which of the two is written back.
 */
using Eltador.AssetEditing.AssetConversion;
using Eltador.EltadorSettings;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.RendererApi;

namespace Eltador.ContentTooling.Common.Gui.Materials;

public class AssetBumpMaterialViewModel : BumpMaterialViewModel, IAssetMaterialViewModel
{
	private readonly BumpTextureSlot _bumpTextureSlot;

	private readonly AssetTextureSlotLoader _textureSlotLoader;

	ICurrentSingleSetting<bool> IAssetMaterialViewModel.IsEnabled => base.IsEnabled;

	public AssetBumpMaterialViewModel(BumpTextureSlot bumpTextureSlot, AssetTextureSlotLoader textureSlotLoader)
		: base(bumpTextureSlot)
	{
		_bumpTextureSlot = bumpTextureSlot;
		_textureSlotLoader = textureSlotLoader;
	}

	public void LoadFromExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
	{
		// The material holds one amount, so both settings receive it; UpdateExchangeableMaterial
		// reads back only the one that matches the map kind.
		base.BumpAmount.SerializedValue = exchangeableMaterial.BumpAmount;
		base.NormalMapIntensity.SerializedValue = exchangeableMaterial.BumpAmount;
		try
		{
			// Map type and texture are changed between BeginLoading and EndLoading; the finally
			// block ensures EndLoading runs even when the type mapping or texture loading throws.
			_bumpTextureSlot.BeginLoading();
			_bumpTextureSlot.BumpMapType.ActiveValue = MaterialConverter.MapExchangeableBumpMapType(exchangeableMaterial.BumpMapType);
			_textureSlotLoader.LoadFromExchangeableMaterialTexture(_bumpTextureSlot, exchangeableMaterial);
		}
		finally
		{
			_bumpTextureSlot.EndLoading();
		}
	}

	public void UpdateExchangeableMaterial(ExchangeableMaterial exchangeableMaterial)
	{
		if (_textureSlotLoader.TryGetExchangeableMaterialTextureFromSlot(_bumpTextureSlot, out var materialTexture))
		{
			exchangeableMaterial.BumpTexture = materialTexture;
			exchangeableMaterial.BumpMapType = MaterialConverter.MapBumpMapKind(_bumpTextureSlot.BumpMapType.ActiveValue);
			BumpMapKind activeValue = _bumpTextureSlot.BumpMapType.ActiveValue;
			// BUMP and DISPLACEMENT write BumpAmount; any other kind writes NormalMapIntensity
			// instead.
			bool hasBumpMap = activeValue == BumpMapKind.BUMP || activeValue == BumpMapKind.DISPLACEMENT;
			exchangeableMaterial.BumpAmount = (float)(hasBumpMap ? base.BumpAmount.ActiveValue : base.NormalMapIntensity.ActiveValue);
		}
		else
		{
			// Without a texture, the material is reset to no bump: UNDEFINED type and zero amount,
			// whatever the slot's settings are.
			exchangeableMaterial.BumpTexture = null;
			exchangeableMaterial.BumpMapType = ExchangeableBumpMapKind.UNDEFINED;
			exchangeableMaterial.BumpAmount = 0f;
		}
	}
}
